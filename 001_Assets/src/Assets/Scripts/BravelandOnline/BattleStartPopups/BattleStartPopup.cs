/*
 * Pre-battle popup that shows the player's picked army for the current preset beside an enemy
 * army, with arrows to switch presets and buttons to start or close. OnConfigure fills every panel
 * and label, wires the button handlers and subscribes to the player's picked-units event, so each
 * change redraws the player panel. OnDestroy removes that subscription. Subclasses override the
 * panel, text and label hooks to change the content.
 */
using System;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class BattleStartPopup : Popup
    {
        [SerializeField]
        protected BattleStartArmyPanel _playerPanel;
        public BattleStartArmyPanel enemyPanel;
        public PPTextMesh refillText;
        public PPTextMesh rewardLabel;
        public PPTextMesh presetLabel;
        public PPButtonBase startButton;
        public PPButtonBase closeButton;
        public PPButtonBase leftArrow;
        public PPButtonBase rightArrow;

        /// <summary>
        /// Set this before the popup is configured. Each enemy slot shows the entry at its own
        /// index, and slots past the end of the array show empty.
        /// </summary>
        [NonSerialized]
        public DungeonData.Unit[] enemy;

        [NonSerialized]
        public Action onStart;

        protected override void OnConfigure()
        {
            base.OnConfigure();

            ConfigurePresetLabel();
            ConfigurePlayerPanel();
            ConfigureEnemyPanel();
            ConfigureRefillText();
            ConfigureRewardLabel();

            if (leftArrow)
                leftArrow.Tap = b => ChangePreset(-1);
            if (rightArrow)
                rightArrow.Tap = b => ChangePreset(1);
            closeButton.Tap = CloseHandler;
            startButton.Tap = b =>
            {
                Close();
                if (onStart != null)
                    onStart();
            };

            player.onUnitsPickedChanged.AddListener(OnUnitsPickedChanged);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            player.onUnitsPickedChanged.RemoveListener(OnUnitsPickedChanged);
        }

        private void ChangePreset(int step)
        {
            // Presets clamp at the ends instead of wrapping. Stepping left from preset 0 leaves it
            // unchanged and skips the redraw.
            var preset = Mathf.Clamp(player.currentPreset + step, 0, Player.PresetCount - 1);
            if (preset == player.currentPreset)
                return;
            player.currentPreset = preset;
            OnChangePreset();
        }

        private void ConfigurePresetLabel()
        {
            if (presetLabel)
                presetLabel.text = (player.currentPreset + 1).ToString();
        }

        protected virtual void ConfigurePlayerPanel()
        {
            _playerPanel.UpdateSlots(slot =>
            {
                var morale = 0;
                // Slots beyond Player.PresetSlots, slots with no picked unit and units without
                // metadata show empty with a count of 0. The amount shown depends on the morale
                // that the lookup returns.
                var unit = slot.index < Player.PresetSlots ? player.GetPickedUnit(slot.index, out morale) : null;
                var creature = unit != null ? CreatureMetadata.Find(unit.name) : null;
                slot.Set(creature, creature ? unit.GetAmount(morale) : 0, true);
            });
        }

        private void ConfigureEnemyPanel()
        {
            if (!enemyPanel)
                return;
            enemyPanel.UpdateSlots(slot =>
            {
                var unit = enemy != null && slot.index < enemy.Length ? enemy[slot.index] : new DungeonData.Unit();
                // Enemy slots are never clickable, and an entry with an empty type shows as an
                // empty slot.
                slot.Set(string.IsNullOrEmpty(unit.type) ? null : CreatureMetadata.Find(unit.type), unit.count, false);
            });
        }

        protected virtual void ConfigureRefillText()
        {
            refillText.text = Localization.GetMessage("BattleStartPopup.ArmyOfPreset");
        }

        protected virtual void ConfigureRewardLabel()
        {
            rewardLabel.text = string.Empty;
        }

        protected virtual void OnUnitsPickedChanged(Player player)
        {
            ConfigurePlayerPanel();
        }

        protected virtual void OnChangePreset()
        {
            ConfigurePresetLabel();
            ConfigurePlayerPanel();
        }
    }
}
