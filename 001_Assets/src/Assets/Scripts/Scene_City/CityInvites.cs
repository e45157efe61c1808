/*
 * On start, asks the register provider for the player's registration type for the invitee list and
 * copies as many invitees as there are CityMan slots into them. It then shows a tappable bubble on
 * the first slot that starts inviting friends. Nothing happens if the request fails.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

public class CityInvites : MonoBehaviour 
{
    public string inviteesResult { get; set; }

    public CityMan[] mans;
    
    void Start()
    {
        StartCoroutine(GetInvitees());
    }

    public IEnumerator GetInvitees()
    {
        var provider = RegisterProvider.GetRegisterProvider(Player.current.cache.registerType);
        var op = provider.GetInvitees();

        while (!op.IsCompleted)
            yield return null;

        if (!op.IsSuccessful)
            yield break;

        // Invitees beyond the slot count are dropped, and slots without an invitee are left
        // unchanged.
        for (int i = 0; i < Mathf.Min(mans.Length, op.data.Length); ++i)
        {            
            mans[i].isActive = true;
            mans[i].id = op.data[i].id;
            mans[i].invName = op.data[i].invName;
            mans[i].isFemale = op.data[i].isFemale;
            mans[i].Init();
        }
        ShowBubble();
    }

    bool ShowRandomBubble()
    {
        int[] ss = new int[mans.Length];

        for (int i = 0; i < ss.Length; ++i)
        {
            ss[i] = i;
        }

        // Five swaps of slot zero with a random slot randomize the start of the scan order; the
        // first active man in that order gets the bubble.
        for (int s = 0; s < 5; ++s)
        {
            int i1 = UnityEngine.Random.Range(0, ss.Length);
            int t = ss[0];
            ss[0] = ss[i1];
            ss[i1] = t;
        }

        for (int k = 0; k < ss.Length; ++k)
        {
            CityMan man = mans[ss[k]];
            if (man.isActive)
            {
                ManBubble bubble = man.CreateBubble();
                StartCoroutine(man.ShowStaticBubble(bubble, 5));
                return true;
            }
        }

        return false;
    }

    bool ShowBubble()
    {
        // Only the first slot is considered; if it is not active, no bubble appears.
        CityMan man = mans[0];
        if (man.isActive)
        {
            ManBubble bubble = man.CreateBubble();
            bubble.GetComponentInChildren<PPSpriteButton>().Tap = (b) =>
            {
                // Taps are ignored when there is no current city screen or while its controls are
                // locked.
                if (!CityScreen.current || CityScreen.current.controlsLocked)
                    return;

                var provider = RegisterProvider.GetRegisterProvider(Player.current.cache.registerType);
                provider.InviteFriends(man);
            };
            StartCoroutine(man.ShowStaticBubble(bubble, 5));
            return true;
        }

        return false;
    }
}
