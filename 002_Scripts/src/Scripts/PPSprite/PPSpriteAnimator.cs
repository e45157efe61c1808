using UnityEngine;

/// <summary>
/// A convenient Unity component that allows changing sprite opacity and scale directly in the Editor.
/// </summary>
[AddComponentMenu("PP Graphics/Sprite Animator")]
[ExecuteInEditMode()]
[RequireComponent(typeof(PPSprite))]
public class PPSpriteAnimator : MonoBehaviour
{
	// Exported for convenience
	[HideInInspector]
	public float opacity;
	
	[HideInInspector]
	public Vector2 scale;
	
	[System.NonSerialized]
	PPSprite _sprite;
	
	[System.NonSerialized]
	Vector2 _prevScale;
	
	[System.NonSerialized]
	float _prevOpacity;
	
	[System.NonSerialized]
	bool _started;
	
	/// <summary>
	/// Without a sprite, scale reads as (1,1); the setter needs _sprite to be present.
	/// </summary>
	Vector2 spriteScale {
		get { return _sprite ? _sprite.scale : Vector2.one; }
		set { _sprite.scale = value; }
	}
	
	/// <summary>
	/// Destroys the GameObject. This method is exported for the Animation feature to call.
	/// </summary>
	public void DestroyGameObject ()
	{
		Destroy (gameObject);
	}
	
	void Start ()
	{
		// Also called from OnEnable, so the values are re-read from the sprite on every enable.
		// Setting the _prev fields to the same values means LateUpdate sees no pending change.
		scale = _prevScale = spriteScale;
		if(_sprite) {
			opacity = _prevOpacity = _sprite.opacity;
		}
		_started = true;
	}
	
	void LateUpdate ()
	{
		if(_sprite == null || !_started)
			return;
		
		// Export changes made by the Animation feature in the Inspector
		if(opacity != _prevOpacity) {
			_prevOpacity = opacity;
			_sprite.opacity = opacity;
		}
		else if(opacity != _sprite.opacity) {
			opacity = _prevOpacity = _sprite.opacity;
		}
		if(scale != _prevScale) {
			spriteScale = _prevScale = scale;
		}
		else if(scale != spriteScale) {
			scale = _prevScale = spriteScale;
		}
	}
	
	void OnEnable ()
	{
		if(!_sprite) {
			_sprite = GetComponent<PPSprite>();
		}
		Start ();
	}
}
