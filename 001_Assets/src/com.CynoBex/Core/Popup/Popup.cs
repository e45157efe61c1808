using System.Collections;
using UnityEngine;

/// <summary>
/// A window over the screen. Spawn makes it from its prefab and calls OnPreConfigure; the caller then sets its fields;
/// on its first frame it calls OnConfigure, waits while CheckLoading says so, fades in and calls OnOpen.
/// Close fades it out (OnClose first) and destroys it.
/// </summary>
public class Popup : MonoBehaviour
{
	private const float FadeTime = 0.2f;

	public PPOpacityController opacityController;

	private bool _closing;

	public bool isReady { get; private set; }

	public static Popup Spawn(Popup prototype)
	{
		var popup = Instantiate(prototype);
		popup.OnPreConfigure();
		return popup;
	}

	protected virtual void OnPreConfigure()
	{
	}

	protected virtual void OnConfigure()
	{
	}

	protected virtual bool CheckLoading()
	{
		return PPTextureManager.current.isLoading;
	}

	protected virtual void OnOpen()
	{
	}

	protected virtual void OnClose()
	{
	}

	protected virtual void OnDestroy()
	{
	}

	private IEnumerator Start()
	{
		if (opacityController)
			opacityController.opacity = 0f;
		OnConfigure();
		while (CheckLoading())
			yield return null;
		for (float t = 0f; t < FadeTime && !_closing; t += Time.unscaledDeltaTime)
		{
			if (opacityController)
				opacityController.opacity = t / FadeTime;
			yield return null;
		}
		if (_closing)
			yield break;
		if (opacityController)
			opacityController.opacity = 1f;
		isReady = true;
		OnOpen();
	}

	public void Close()
	{
		if (_closing)
			return;
		_closing = true;
		isReady = false;
		OnClose();
		StartCoroutine(FadeOut());
	}

	public void CloseHandler(PPButtonBase button)
	{
		Close();
	}

	private IEnumerator FadeOut()
	{
		float start = opacityController ? opacityController.opacity : 1f;
		for (float t = FadeTime; t > 0f; t -= Time.unscaledDeltaTime)
		{
			if (opacityController)
				opacityController.opacity = start * t / FadeTime;
			yield return null;
		}
		Destroy(gameObject);
	}
}
