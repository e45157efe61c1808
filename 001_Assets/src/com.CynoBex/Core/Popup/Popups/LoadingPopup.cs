/*
 * Loading popup whose appearance can be delayed and dimmed.
 */
using UnityEngine;

public class LoadingPopup : Popup {
    public PPTextMesh messageLabel;

    private float _showTime;
    private float _opacity = 1f;

    public string message {
        get { return messageLabel.text; }
        set { messageLabel.text = value; }
    }

    public static LoadingPopup Create(string text) {
        return Create(text, 0f, 1f);
    }

    public static LoadingPopup Create(string text, float delay, float opacity) {
        var popup = (LoadingPopup)Spawn(Resources.Load<LoadingPopup>("Popups/LoadingPopup"));
        popup.message = text;
        // CheckLoading holds back the fade-in until this time. With a delay the popup stays hidden
        // until then, and if it is closed before then it never shows.
        popup._showTime = Time.unscaledTime + delay;
        popup._opacity = opacity;
        return popup;
    }

    protected override bool CheckLoading() {
        return Time.unscaledTime < _showTime || base.CheckLoading();
    }

    protected override void OnOpen() {
        // Applied after the fade-in has reached full opacity, so an opacity of 0.5 jumps from 1
        // down to 0.5.
        opacityController.opacity = _opacity;
    }
}
