/*
 * Shows the player's VK friends three per page in an invite popup, with up/down buttons to page
 * through them. OnConfigure starts the GetFriends coroutine for page 0. When the provider's
 * request completes, SetSlots rebuilds the slot objects and enables the paging buttons. An empty
 * page past the first steps back one page and marks the list as ended.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

public class VkInvitePopup : Popup
{
    [SerializeField]
    public VkInvitePopupSlot slotPrototype;
    [SerializeField]
    public Transform[] taskContainers;
    [SerializeField]
    public Transform tasksParent;
    [SerializeField]
    public PPTextMesh[] times;
    [SerializeField]
    public PPButtonBase okButton;
    [SerializeField]
    public PPButtonBase upButton;
    [SerializeField]
    public PPButtonBase downButton;
    [SerializeField]
    public CooldownTaskUpdatePopup popupPrototype;
    /// <summary>
    /// Page size, and also how many friends each request asks for.
    /// </summary>
    private static int SlotsNum = 3;
    private VKRegisterProvider provider;

    private List<VkInvitePopupSlot> _slots;

    private int _startIndex;

    private FriendData[] _friendsData;

    private bool _lastPage;

    /// <summary>
    /// Page index times SlotsNum gives the first friend requested, so page 2 asks for friends 6 to
    /// 8. The coroutine waits one frame at a time until the provider finishes. On failure the
    /// current slots stay as they were.
    /// </summary>
    public IEnumerator GetFriends(int index)
    {
        LoadingPopup loader = LoadingPopup.Create(Localization.GetMessage("VkInvitePopup.LoadingFriends"), 0.5f, 1f);
        provider = (VKRegisterProvider)RegisterProvider.GetRegisterProvider(Player.current.cache.registerType);
        RegisterProviderOperationFriends fromIndex = provider.GetFriendsFromIndex(index * SlotsNum, SlotsNum);

        while (!fromIndex.IsCompleted)
        {
            yield return null;   
        }

        loader.Close();

        if (!fromIndex.IsSuccessful)
            yield break;

        _friendsData = fromIndex.data;
        SetSlots();
    }


    private void ClearSlots()
    {
        foreach (VkInvitePopupSlot slot in _slots)
        {
            Destroy(slot.gameObject);
        }
        _slots.Clear();
    }

    private void SetSlots()
    {
        ClearSlots();

        // Friend i goes into taskContainers[i], so a page must not hold more friends than there
        // are containers.
        for (int i = 0; i < _friendsData.Length; i++)
        {
            VkInvitePopupSlot slot = Instantiate(slotPrototype);
            slot.gameObject.SetActive(true);
            Utilities.AttachTo(slot.transform, taskContainers[i], Vector3.zero);
            slot.opacityController.opacityController = opacityController;
            slot.Configure(_friendsData[i]);
            slot.Invite = OnInvitePressed;
            slot.applyButton.IsEnabled = true;
            _slots.Add(slot);
        }

        // A short page means no more friends follow, so paging down is disabled.
        if (_friendsData.Length < SlotsNum || _lastPage)
        {
            downButton.IsEnabled = false;
        }
        else
        {
            downButton.IsEnabled = true;
        }

        if (_startIndex <= 0)
        {
            upButton.IsEnabled = false;
        }
        else
        {
            upButton.IsEnabled = true;
        }

        // An empty page past the first means the end was passed. This reloads the previous page
        // and sets _lastPage so that reload keeps the down button off.
        if (_friendsData.Length == 0 && _startIndex > 0)
        {
            _startIndex--;
            StartCoroutine(GetFriends(_startIndex));
            _lastPage = true;
        }
        else
        {
            _lastPage = false;
        }
    } 

    protected override void OnPreConfigure()
    {
        _slots = new List<VkInvitePopupSlot>();
    }

    protected override void OnConfigure()
    {
        _startIndex = 0;
        okButton.Tap = CloseHandler;
        upButton.Tap = OnScrollTap;
        downButton.Tap = OnScrollTap;

        StartCoroutine(GetFriends(_startIndex));
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    private void OnScrollTap(PPButtonBase button)
    {
        // The button's Index is added to the page number, so Index 1 pages forward and is refused
        // once the last page is known.
        if (button.Index == 1 && _lastPage)
            return;

        _startIndex += button.Index;
        StartCoroutine(GetFriends(_startIndex));
    }

    private void OnInvitePressed(FriendData data)
    {
        // provider is set only inside GetFriends, so taps that come before any request finishes
        // are ignored.
        if (provider != null)
            provider.InviteFriend(data.id, data.invName);
    }
}
