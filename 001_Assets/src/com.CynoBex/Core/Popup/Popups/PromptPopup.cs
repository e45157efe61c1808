/*
 * Shows a yes/no prompt loaded from the Popups/PromptPopup resource and records a single answer.
 * Create spawns and fills the popup, and OnConfigure wires both buttons to Answer. Answer keeps
 * only the first answer and then closes. OnClose turns a missing answer into No and hands the
 * popup to onResult. Callers either set onResult or yield on WaitForResult, which ends once result
 * leaves None or the popup is destroyed.
 */
using System;
using System.Collections;
using UnityEngine;

public enum PromptPopupResult {
    None,
    Yes,
    No,
}

public class PromptPopup : Popup {
    public PPTextMesh message;
    public PPButtonBase yesButton;
    public PPButtonBase noButton;

    [NonSerialized]
    public PromptPopupResult result;

    public Action<PromptPopup> onResult;

    private float _opacity = 1f;

    /// <summary>
    /// The opacity is stored and applied only in OnOpen, while the background value goes straight
    /// to backgroundOpacity.
    /// </summary>
    public static PromptPopup Create(string text, float opacity, float background) {
        var popup = (PromptPopup)Spawn(Resources.Load<PromptPopup>("Popups/PromptPopup"));
        popup.message.text = text;
        popup._opacity = opacity;
        popup.backgroundOpacity = background;
        return popup;
    }

    public static PromptPopup Create(float z, string text) {
        var popup = (PromptPopup)Spawn(Resources.Load<PromptPopup>("Popups/PromptPopup"), z);
        popup.message.text = text;
        return popup;
    }

    public YieldInstruction WaitForResult() {
        return StartCoroutine(WaitForResultCoroutine());
    }

    private IEnumerator WaitForResultCoroutine() {
        // A destroyed Unity object tests false, so the wait also ends when the popup goes away
        // without an answer.
        while (this && result == PromptPopupResult.None) {
            yield return null;
        }
    }

    protected override void OnOpen() {
        opacityController.opacity = _opacity;
    }

    protected override void OnConfigure() {
        yesButton.Tap = b => Answer(PromptPopupResult.Yes);
        noButton.Tap = b => Answer(PromptPopupResult.No);
    }

    private void Answer(PromptPopupResult answer) {
        if (result == PromptPopupResult.None) {
            result = answer;
        }
        Close();
    }

    protected override void OnClose() {
        if (result == PromptPopupResult.None) {
            result = PromptPopupResult.No;
        }
        // The field is cleared before the call, so a later close does not run the same callback
        // again unless it was set anew.
        var callback = onResult;
        onResult = null;
        if (callback != null) {
            callback(this);
        }
    }
}
