/*
 * Asks the player to confirm a spell upgrade. The caller sets the title, both descriptions, the
 * icon, both costs and onResult before configure. The description shows the current text with the
 * change to each number at the next level marked inline. Either button sets result, calls onResult
 * and closes the popup. onResult is cleared before the call, so a second tap cannot invoke it
 * again.
 */
using System;
using UnityEngine;
using RalteNex;
using System.Collections.Generic;
using System.Text;

public class UpgradeSpellPopup : Popup {

    [SerializeField]
    private PPTextMesh _description;
    [SerializeField]
    private PPTextMesh _title;
    [SerializeField]
    private PPTextMesh _cost;
    [SerializeField]
    private PPTextMesh _costRunes;
    [SerializeField]
    private PPSprite _image;

    [NonSerialized]
    public PPSpriteBundle iconSpriteBundle;

    [NonSerialized, PPSpriteProperty("@iconSpriteBundle")]
    public string iconSprite;

    [NonSerialized, PPTextArea]
    public string description;

    [NonSerialized, PPTextArea]
    public string title;

    [NonSerialized, PPTextArea]
    public string descriptionNextLevel;

    public PPSpriteButton okButton;

    public PPSpriteButton closeButton;

    [NonSerialized]
    public bool result;

    [NonSerialized]
    public int cost;
    [NonSerialized]
    public int costRunes;

    public Action<UpgradeSpellPopup> onResult;

    protected override void OnConfigure() {

        result = false;

        _title.text = title;
        _cost.text = cost.ToString();
        _costRunes.text = costRunes.ToString();

        // Shrinks the cost font by one step per character beyond 5, never below 1; a 7-digit cost
        // loses 2.
        if (_cost.text.Length >= 6) {
            _cost.textMesh.characterSize -= _cost.text.Length - 5;
            _cost.textMesh.characterSize = UnityEngine.Mathf.Max(1.0f, _cost.textMesh.characterSize);
        }
        _description.text = ConfigureDesctiption(description, descriptionNextLevel).WrapRich(25);
        _image.ChangeBundle(iconSpriteBundle);
        _image.Play(iconSprite);

        closeButton.Tap = (b) => {
            result = false;

            if (onResult != null) {
                var callback = onResult;
                onResult = null;
                callback(this);
            }
            Close();
        };
        okButton.Tap = (b) => {
            result = true;

            if (onResult != null) {
                var callback = onResult;
                onResult = null;
                callback(this);
            }
            Close();
        };
    }

    /// <summary>
    /// Returns the other text when either one is empty. Otherwise it collects every run of digits
    /// from both texts in order, and returns the current text unchanged when the counts differ.
    /// Each changed number gets a "+delta" or "-delta" color tag inserted right after it. For
    /// example, "Deals 10 damage" against "Deals 15 damage" becomes "Deals
    /// 10&lt;color=#1b8200&gt;+5&lt;/color&gt; damage".
    /// </summary>
    private string ConfigureDesctiption(
        string descriptionCurrent, string descriptionNext) {
        if (string.IsNullOrEmpty(descriptionNext)) {
            return descriptionCurrent;
        }
        if (string.IsNullOrEmpty(descriptionCurrent)) {
            return descriptionNext;
        }

        var vars_cur = new List<int>();
        var vars_next = new List<int>();
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < descriptionCurrent.Length; ++i) {
            // The inner loop consumes a whole digit run, then the outer ++i steps past the
            // character that ended it.
            sb.Length = 0;
            for (; i < descriptionCurrent.Length &&
                 (descriptionCurrent[i] >= '0' && descriptionCurrent[i] <= '9');
                 ++i) {
                sb.Append(descriptionCurrent[i]);
            }
            if (sb.Length > 0) {
                vars_cur.Add(int.Parse(sb.ToString()));
            }
        }

        for (int i = 0; i < descriptionNext.Length; ++i) {
            sb.Length = 0;
            for (; i < descriptionNext.Length &&
                 (descriptionNext[i] >= '0' && descriptionNext[i] <= '9');
                 ++i) {
                sb.Append(descriptionNext[i]);
            }
            if (sb.Length > 0) {
                vars_next.Add(int.Parse(sb.ToString()));
            }
        }

        var description = new StringBuilder(descriptionCurrent);
        // Search start in the growing description, so each number is looked up after the previous
        // one.
        int dPos = 0;

        if (vars_cur.Count != vars_next.Count) {
            return description.ToString();
        }
        // Unchanged numbers only advance dPos; a changed number that is not found from dPos onward
        // is skipped.
        for (int i = 0; i < vars_cur.Count; ++i) {
            if (vars_cur[i] == vars_next[i]) {
                dPos = description.ToString().IndexOf(
                    vars_cur[i].ToString(), dPos) + 1;
            } else {
                int pos = description.ToString().IndexOf(
                    vars_cur[i].ToString(), dPos);
                if (pos < 0) {
                    continue;
                }
                if (vars_cur[i] < vars_next[i]) {
                    description.Insert(pos + vars_cur[i].ToString().Length,
                        "<color=#1b8200>+" +
                        (vars_next[i] - vars_cur[i]).ToString() +
                        "</color>");
                } else {
                    description.Insert(pos + vars_cur[i].ToString().Length,
                        "<color=#bf1e13>-" +
                        (vars_cur[i] - vars_next[i]).ToString() +
                        "</color>");
                }

                // Moves dPos beyond this number and part of the inserted tag, so the next search
                // starts after it.
                dPos = pos + vars_cur[i].ToString().Length + 1 +
                    Mathf.Abs(vars_cur[i] - vars_next[i]).ToString().Length;
            }
        }
        return description.ToString();
    }
}
