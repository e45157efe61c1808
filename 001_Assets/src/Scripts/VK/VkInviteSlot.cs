/*
 * One friend row in the invite popup: Configure shows the friend's name and avatar and routes the
 * button to the Invite callback.
 */
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

public class VkInvitePopupSlot : MonoBehaviour
{
    [SerializeField] 
    public PPOpacityController opacityController;
    [SerializeField]
    public PPTextMesh description;
    [SerializeField]
    public PPBackgroundArea avatarBackground;
    [SerializeField]
    public PPButtonBase applyButton;

    public TasksProgress progress { get; private set; }

    public int numTask { get; private set; }

    public System.Action<FriendData> Invite;

    private FriendData _data;

      public void Configure(FriendData friend)
    {
        _data = friend;
        description.text = _data.invName;
        applyButton.Tap = OnInvitePressed;
        var material = new PPInstanceMaterial(Shader.Find("RalteNex/Sprite"));
        // Retina displays load the large avatar, and others load the normal one.
        string texture = PPGraphicsCore.current.isRetina ? _data.avaUrlLarge : _data.avaUrlNormal;
        material.SetTexture("_MainTex", texture);
        avatarBackground.SetMaterial(material);
        material.Release();
    }

    /// <summary>
    /// Does nothing when no Invite callback is set.
    /// </summary>
    private void OnInvitePressed(PPButtonBase button)
    {
        if (Invite != null)
        {
            Invite(_data);
        }
    }
}
