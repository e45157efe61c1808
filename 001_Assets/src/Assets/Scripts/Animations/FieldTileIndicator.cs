/*
 * Moves an indicator along y by distance over time while fading it out, then calls Finish, which
 * destroys it unless overridden.
 */
using UnityEngine;

public class FieldTileIndicator : MonoBehaviour
{
	public PPTextLabel value;

	public PPOpacityController opacityController;

	public float time = 1f;

	public float distance = 40f;

	protected float direction = 1f;

	protected float speed = 1f;

	private float _elapsed;

	private Vector3 _start;

	protected virtual void Start()
	{
		_start = transform.position;
	}

	protected virtual void Update()
	{
		// Speed scales elapsed time, so speed 2 with time 1 finishes in half a second.
		_elapsed += Time.deltaTime * speed;
		float t = Mathf.Clamp01(_elapsed / Mathf.Max(time, 0.01f));
		transform.position = _start + new Vector3(0f, distance * t * direction, 0f);
		if (opacityController)
		{
			opacityController.opacity = 1f - t;
		}
		if (t >= 1f)
		{
			Finish();
		}
	}

	protected virtual void Finish()
	{
		Destroy(gameObject);
	}
}
