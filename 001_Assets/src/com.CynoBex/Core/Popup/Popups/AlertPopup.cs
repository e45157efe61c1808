/*
 * Message popup with an OK button, created from its prefab with the text set right after Spawn,
 * optionally at a given z. onClose runs once during Close and is then cleared.
 */
using System;
using UnityEngine;

public class AlertPopup : Popup {
    public PPTextMesh message;
    public PPButtonBase okButton;

    public Action<AlertPopup> onClose;

    public static AlertPopup Create(string text) {
        var popup = (AlertPopup)Spawn(Resources.Load<AlertPopup>("Popups/AlertPopup"));
        popup.message.text = text;
        return popup;
    }

    public static AlertPopup Create(float z, string text) {
        var popup = (AlertPopup)Spawn(Resources.Load<AlertPopup>("Popups/AlertPopup"), z);
        popup.message.text = text;
        return popup;
    }

    protected override void OnConfigure() {
        okButton.Tap = CloseHandler;
    }

    protected override void OnClose() {
        if (onClose != null) {
            onClose(this);
        }
        onClose = null;
    }
}
