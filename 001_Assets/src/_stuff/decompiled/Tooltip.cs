/*
 * Floating text tooltip that fades in after creation and fades out before destroying itself.
 * _state is 0 before appearing, 1 while AppearCoroutine runs, 2 when fully shown and 3 once
 * closing. Appearing waits for texture loading, then uses a camera's view to flip the bubble away
 * from screen edges. Subclasses can override Configure, Cleanup, ConfigureLayout, Invert and
 * InvertContent.
 */
using System.Collections;
using UnityEngine;

public class Tooltip : MonoBehaviour
{
	private const float AppearTime = 0.3f;

	[System.NonSerialized]
	public string text;

	[SerializeField]
	protected PPOpacityController opacityController;

	[SerializeField]
	protected PPTextMesh textMesh;

	private int _state;

	public bool isVisible { get; private set; }

	private void Start()
	{
		// Skips setup when Close has already marked the tooltip closing.
		if (_state != 3)
		{
			Configure();
			opacityController.opacity = 0f;
			// Started by name so that Close can stop it by name.
			StartCoroutine("AppearCoroutine");
		}
	}

	protected virtual void Configure()
	{
		textMesh.text = RalteNex.PPText.Wrap(text, 30);
	}

	public void Close()
	{
		if (_state != 3)
		{
			// Not yet appearing, so it is destroyed at once with no fade.
			if (_state == 0)
			{
				_state = 3;
				Object.Destroy(base.gameObject);
				return;
			}
			if (_state == 1)
			{
				StopCoroutine("AppearCoroutine");
			}
			Cleanup();
			_state = 3;
			StartCoroutine("DisappearCoroutine");
		}
	}

	protected virtual void Cleanup()
	{
	}

	private IEnumerator AppearCoroutine()
	{
		_state = 1;
		// Waits at least one frame and then while textures load, so layout uses loaded sprite
		// bounds.
		do
		{
			yield return null;
		}
		while (PPTextureManager.current.isLoading);
		Camera[] allCameras = Camera.allCameras;
		GameObject gameObject = base.gameObject;
		// Picks the last camera in Camera.allCameras whose culling mask includes this object's
		// layer.
		for (int i = allCameras.Length - 1; i >= 0; i--)
		{
			if ((allCameras[i].cullingMask & (1 << gameObject.layer)) != 0)
			{
				ConfigureLayout(allCameras[i]);
				break;
			}
		}
		while (opacityController.opacity < 1f)
		{
			yield return null;
			// Opacity rises by deltaTime / 0.3 per frame, so the fade from 0 to 1 takes about 0.3
			// s.
			opacityController.opacity += Time.deltaTime / 0.3f;
		}
		isVisible = true;
		_state = 2;
	}

	protected virtual void ConfigureLayout(Camera camera)
	{
		PPSprite component = GetComponent<PPSprite>();
		Rect spriteArea = component.GetSpriteArea();
		// Bounds are centred on world origin using orthographic size. Example: size 384 and aspect
		// 4/3 give a half width of 512, so X flips when the right edge reaches 502 or the left
		// edge reaches -502.
		float halfWidth = camera.orthographicSize * camera.aspect;
		bool invertX = false;
		bool invertY = false;
		Vector3 position = base.transform.position;
		if (position.x + spriteArea.xMax >= halfWidth - 10f || position.x + spriteArea.xMin <= 0f - halfWidth + 10f)
		{
			invertX = true;
		}
		float orthographicSize = camera.orthographicSize;
		if (position.y + spriteArea.yMax >= orthographicSize - 10f || position.y + spriteArea.yMin <= 0f - orthographicSize + 10f)
		{
			invertY = true;
		}
		if (invertX || invertY)
		{
			Invert(invertX, invertY);
		}
	}

	protected virtual void Invert(bool invertX, bool invertY)
	{
		PPSprite component = GetComponent<PPSprite>();
		if (invertX)
		{
			// Negating scale and offset on an axis mirrors the bubble.
			Vector2 scale = component.scale;
			scale.x = 0f - scale.x;
			component.scale = scale;
			scale = component.offset;
			scale.x = 0f - scale.x;
			component.offset = scale;
		}
		if (invertY)
		{
			Vector2 scaleY = component.scale;
			scaleY.y = 0f - scaleY.y;
			component.scale = scaleY;
			scaleY = component.offset;
			scaleY.y = 0f - scaleY.y;
			component.offset = scaleY;
		}
		InvertContent(invertX, invertY);
	}

	protected virtual void InvertContent(bool invertX, bool invertY)
	{
		// Mirrors the text's position with the bubble without flipping the text itself.
		if (invertX)
		{
			Transform transform = textMesh.transform;
			Vector3 localPosition = transform.localPosition;
			localPosition.x = 0f - localPosition.x;
			transform.localPosition = localPosition;
		}
		if (invertY)
		{
			Transform transform2 = textMesh.transform;
			Vector3 localPosition2 = transform2.localPosition;
			localPosition2.y = 0f - localPosition2.y;
			transform2.localPosition = localPosition2;
		}
	}

	private IEnumerator DisappearCoroutine()
	{
		// isVisible turns false as soon as the fade-out starts.
		isVisible = false;
		while (opacityController.opacity > 0f)
		{
			yield return null;
			opacityController.opacity -= Time.deltaTime / 0.3f;
		}
		Object.Destroy(base.gameObject);
	}
}
