/*
 * Base for all popups. Spawn instantiates a prefab and calls OnPreConfigure at once, so callers
 * can set fields before Start runs. Start registers the popup, hides it, calls OnConfigure, waits
 * while CheckLoading is true, fades in, sets isReady and calls OnOpen. Close takes effect only
 * once: it clears isReady, calls OnClose and fades out from the current opacity before Destroy.
 * Fades use unscaled time, so they still run when the time scale is zero.
 */
using System.Collections;
using UnityEngine;

public class Popup : PopupBase
{
    private const float FadeTime = 0.2f;

    public PPOpacityController opacityController;

    public PPSprite backgroundSprite;

    /// <summary>
    /// Background opacity at the end of the fade-in; the fade multiplies it.
    /// </summary>
    protected float backgroundOpacity = 1f;

    private static int s_order;

    private bool _closing;

    protected bool _isDone
    {
        get { return _closing; }
    }

    public bool isReady { get; private set; }

    protected BravelandOnline.Core.Player player
    {
        get { return BravelandOnline.Core.Player.current; }
    }

    public PPTouchLayer touchLayer
    {
        get
        {
            var area = TouchLayerArea.FindLayer(this);
            // The layer of the TouchLayerArea found for this popup, or the ground layer when there
            // is none.
            return area ? area.Layer : PPTouchManager.current.groundLayer;
        }
    }

    public static Popup Spawn(Popup prototype)
    {
        var popup = Instantiate(prototype);
        popup.OnPreConfigure();
        return popup;
    }

    public static Popup Spawn(Popup prototype, float z)
    {
        var popup = Spawn(prototype);
        var position = popup.transform.position;
        popup.transform.position = new Vector3(position.x, position.y, z);
        return popup;
    }

    /// <summary>
    /// Each new popup lowers its zIndex a little more than the one before; the third popup created
    /// loses 0.003. Later popups are therefore asked for touches first.
    /// </summary>
    protected virtual void Awake()
    {
        var area = GetComponent<TouchLayerArea>();
        if (area)
        {
            area.zIndex -= ++s_order * 0.001f; // the touch manager asks the smallest zIndex first
        }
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

    protected virtual void Destroy()
    {
        Destroy(gameObject);
    }

    private IEnumerator Start()
    {
        Register(this);
        if (opacityController)
        {
            opacityController.opacity = 0f;
        }
        SetBackground(0f);
        OnConfigure();
        while (CheckLoading())
        {
            yield return null;
        }
        for (float t = 0f; t < FadeTime && !_closing; t += Time.unscaledDeltaTime)
        {
            if (opacityController)
            {
                opacityController.opacity = t / FadeTime;
            }
            SetBackground(t / FadeTime);
            yield return null;
        }
        // Closing during the fade-in ends the coroutine here, so isReady and OnOpen are never
        // reached.
        if (_closing)
        {
            yield break;
        }
        if (opacityController)
        {
            opacityController.opacity = 1f;
        }
        SetBackground(1f);
        isReady = true;
        OnOpen();
    }

    private void SetBackground(float k)
    {
        if (backgroundSprite)
        {
            backgroundSprite.opacity = k * backgroundOpacity;
        }
    }

    public void Close()
    {
        if (_closing)
        {
            return;
        }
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
        // A popup closed mid fade-in starts from its partial opacity; from 0.6 it falls as 0.6 * t
        // / 0.2.
        float start = opacityController ? opacityController.opacity : 1f;
        for (float t = FadeTime; t > 0f; t -= Time.unscaledDeltaTime)
        {
            if (opacityController)
            {
                opacityController.opacity = start * t / FadeTime;
            }
            SetBackground(start * t / FadeTime);
            yield return null;
        }
        Destroy();
    }
}
