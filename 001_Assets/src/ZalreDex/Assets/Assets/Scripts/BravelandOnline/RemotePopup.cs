/*
 * Base class for popups whose content comes from a subclass's OnLoad coroutine. Load drives that
 * coroutine, and if loading lasts past _appearDelay the popup appears showing its waiting layer.
 * When loading ends the content either shows at once or cross-fades in over 0.3 seconds. A private
 * state moves from Loading to Finishing to Loaded, and OnClose switches it to Closing so a closed
 * popup skips the reveal.
 */
using System.Collections;
using BravelandOnline.Core;
using UnityEngine;

public abstract class RemotePopup : Popup
{
    private const float AppearTime = 0.3f;
    public PPOpacityController contentOpacityController;
    public PPOpacityController waitingOpacityController;
    public PPButtonBase closeButton;
    private RemotePopup.State _state;
    private bool _appear;
    /// <summary>
    /// Seconds of loading before the popup appears; set by subclasses and counted down in unscaled
    /// time, so a paused time scale does not delay it.
    /// </summary>
    protected float _appearDelay;

    protected override void OnPreConfigure()
    {
        base.OnPreConfigure();
        this._state = RemotePopup.State.Loading;
        this._appear = false;
    }

    /// <summary>
    /// The popup reports itself as loading until _appear becomes true.
    /// </summary>
    protected override bool CheckLoading()
    {
        return !this._appear;
    }

    protected override void OnConfigure()
    {
        if (this.closeButton)
            this.closeButton.Tap = new System.Action<PPButtonBase>(this.OnCloseTap);
        this.StartCoroutine(this.Load());
    }

    protected abstract IEnumerator OnLoad();

    /// <summary>
    /// The subclass enumerator is stepped by hand and each yielded value is passed on to Unity, so
    /// nested yield instructions still work.
    /// </summary>
    private IEnumerator Load()
    {
        IEnumerator e = this.OnLoad();
        if (e != null)
        {
            while (e.MoveNext())
            {
                yield return e.Current;
                // After each step, once the delay has run out while still Loading, the popup may
                // appear, showing the waiting layer.
                if ((double) this._appearDelay <= 0.0 && this._state == RemotePopup.State.Loading)
                    this._appear = true;
                this._appearDelay -= Time.unscaledDeltaTime;
            }
        }
        // FinishLoading may already have been called by the subclass during OnLoad; this check
        // keeps OnFinishLoading from running a second time in that case.
        if (this._state == RemotePopup.State.Loading)
            this.FinishLoading();
        if (this._state != RemotePopup.State.Closing)
        {
            this._state = RemotePopup.State.Loaded;
            // When loading ended before the popup ever appeared, the content is shown fully at
            // once with no fade.
            if (!this._appear)
            {
                this.contentOpacityController.opacity = 1f;
                this.waitingOpacityController.opacity = 0.0f;
                yield return null;
                this._appear = true;
            }
            else
            {
                // Content opacity is held just above zero while texture and sound loading
                // finishes. Then t counts down from 0.3: at t = 0.15 content is 0.5 and the
                // waiting layer 0.5.
                this.contentOpacityController.opacity = Mathf.Epsilon;
                yield return null;
                while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading)
                    yield return null;
                for (float t = 0.3f; (double) t > 0.0; t -= Time.unscaledDeltaTime)
                {
                    this.contentOpacityController.opacity = Mathf.Max(1f - t / 0.3f, Mathf.Epsilon);
                    this.waitingOpacityController.opacity = t / 0.3f;
                    yield return null;
                }
                this.contentOpacityController.opacity = 1f;
                this.waitingOpacityController.opacity = 0.0f;
            }
        }
    }

    protected virtual void OnCloseTap(PPButtonBase button)
    {
        this.Close();
    }

    protected void FinishLoading()
    {
        if (this._state == RemotePopup.State.Loading)
            this._state = RemotePopup.State.Finishing;
        this.OnFinishLoading();
    }

    protected abstract void OnFinishLoading();

    protected override void OnClose()
    {
        // Only an unfinished load becomes Closing, which makes Load skip the reveal; a Loaded
        // popup keeps its state.
        if (this._state == RemotePopup.State.Loading || this._state == RemotePopup.State.Finishing)
            this._state = RemotePopup.State.Closing;
        base.OnClose();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    private enum State
    {
        Loaded,
        Finishing,
        Loading,
        Closing,
    }
}
