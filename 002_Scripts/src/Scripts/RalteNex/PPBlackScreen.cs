/*
 * A full-screen black overlay that fades in over 0.3 seconds and survives scene loads. On Hide it
 * fades out over 0.4 seconds and then destroys itself.
 */
using UnityEngine;
using System.Collections;

public class PPBlackScreen : MonoBehaviour
{
	[SerializeField]
	protected PPBackground _background;
	[SerializeField]
	protected Camera _camera;
	private bool _showInstant;

	public static PPBlackScreen Create(bool showInstant)
	{
		var prefab = Resources.Load("RalteNex/BlackScreen");
		var instance = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
		var component = instance.GetComponent<PPBlackScreen>();
		// Set after Instantiate, so Awake has already run but Start, which reads it, has not.
		component._showInstant = showInstant;
		return component;
	}
	public YieldInstruction Hide()
	{
		return StartCoroutine("DoHide");
	}

	void Awake()
	{
		// Orthographic size is half the screen height in pixels, halved again on retina. The
		// background is two units larger than the view.
		var height = 0.5f * Screen.height;
		if (AutoSingletonBehaviour<PPGraphicsCore>.current.isRetina)
			height *= 0.5f;
		_background.size = new Vector2(2 * height * _camera.aspect, 2 * height);
		_background.size.x += 2;
		_background.size.y += 2;

		_camera.orthographicSize = height;
	}

	IEnumerator Start()
	{
		DontDestroyOnLoad(gameObject);

		if (_showInstant)
		{
			_background.opacity = 1;
			yield break;
		}

		float time = 0;
		while (time < 0.3f)
		{
			_background.opacity = time / 0.3f;
			yield return null;
			time += Time.deltaTime;
		}
		_background.opacity = 1;
	}

	IEnumerator DoHide()
	{
		float time = 0.4f;
		while (time > 0)
		{
			_background.opacity = time / 0.4f;
			yield return null;
			time -= Time.deltaTime;
		}
		_background.opacity = 0;

		Destroy(gameObject);
	}
}
