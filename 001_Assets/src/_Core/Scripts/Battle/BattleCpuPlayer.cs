/*
 * Computer-controlled battle side. It takes its decisions from the AILogicState passed to Setup,
 * or from the shared instance when none was given, and manages runes and one spell use per turn.
 * Configure fills runes to the provider's maximum and creates the spells. StartNewTurn turns
 * spells back on and adds one rune in rounds 2 through the provider's recovery limit. ConsumeSpell
 * pays the rune cost and turns spells off until the next turn. When adjustDifficulty is set, the
 * loaded army is rescaled by AdjustArmyForDifficulty, which moves power through boss hit points
 * and through unit counts of regular stacks.
 */
using System.Collections;
using System.Collections.Generic;

using BravelandOnline.Core;

using RalteNex;

using UnityEngine;

namespace BravelandOnline
{
    public class BattleCpuPlayer : BattlePlayerBase
    {
        public const string Base = "WorldMapUI";

        private BattleStateBase _aiState;
        private bool _spellsAvailable;

        /// <summary>
        /// Null leaves the loaded army unchanged; any value is passed to AdjustArmyForDifficulty as
        /// its coefficient, and exactly 1 also changes nothing.
        /// </summary>
        public float? adjustDifficulty { get; set; }

        public override bool isSpecialButtonAvailable { get { return _spellsAvailable; } }

        public void Setup(IPlayerProvider player, AILogicState ai)
        {
            this.player = player;
            this._aiState = ai;
        }

        public override void Configure()
        {
            if (spellProvider != null)
            {
                // Runes start full. With no spell provider the rune values are left as they are,
                // but InstantiateSpells still runs.
                this.maxRunes = spellProvider.GetMaxRunes();
                this.runes = this.maxRunes;
            }

            InstantiateSpells(spellProvider, this, out availableSpells);
        }

        public override IEnumerator StartNewTurn()
        {
            _spellsAvailable = true;

            // Round 1 never adds a rune. For example, with a recovery limit of 3, rounds 2 and 3
            // each add one and later rounds add none.
            if (BattleScene.current.currentRound > 1 && BattleScene.current.currentRound <= spellProvider.GetMaxRuneRecoveryRound())
            {
                AddRunes(1);
            }

            yield break;
        }

        void AddRunes(int value)
        {
            // The amount is capped at the missing runes. For example, 4 of 5 runes plus 3 adds
            // only 1.
            value = Mathf.Min(this.maxRunes - this.runes, value);
            this.runes += value;
        }

        public override BattleStateBase GetDecisionState(BattleScene scene, CreatureStack currentStack, bool requireAi)
        {
            return _aiState ?? AILogicState.instance;
        }

        public override void Initialize(SpellsButton specialButton)
        {
            // Null entries are skipped. Each spell gets this player before its Initialize call.
            if (availableSpells != null)
            {
                for (int i = 0; i < availableSpells.Length; i++)
                {
                    if (availableSpells[i])
                    {
                        availableSpells[i].SetPlayer(this);
                        availableSpells[i].Initialize();
                    }
                }
            }
        }

        public override Spell FindSpell(string name)
        {
            if (availableSpells == null)
            {
                return null;
            }

            for (int i = 0; i < availableSpells.Length; i++)
            {
                // Matches on className, the same key that GetAction passes for spell decisions.
                if (availableSpells[i] && availableSpells[i].className == name)
                {
                    return availableSpells[i];
                }
            }

            return null;
        }

        public override void ConsumeSpell(Spell spell)
        {
            // Runes do not go below zero, so a cost above the balance leaves zero. Spells stay off
            // until StartNewTurn turns them on again.
            this.runes = Mathf.Max(0, this.runes - spell.runeCost);

            _spellsAvailable = false;
        }

        public void SkipSpell()
        {
            _spellsAvailable = false;
        }

        protected override void ProcessLoadedArmy(List<CreatureStack> army)
        {
            base.ProcessLoadedArmy(army);

            if (adjustDifficulty != null)
            {
                AdjustArmyForDifficulty(army, adjustDifficulty.Value);
            }
        }

        /// <summary>
        /// Rescales an army toward coeff times its power. The gap |coeff − 1| × total power is
        /// rounded up to a multiple of 20. A share proportional to boss power is applied to boss
        /// hit points and leadership, and the rest is spent adding or removing single units in
        /// regular stacks. For example, total 500 with coeff 0.85 gives 75, which rounds up to 80.
        /// </summary>
        public static void AdjustArmyForDifficulty(List<CreatureStack> totalArmy, float coeff)
        {
            if (coeff == 1)
            {
                return;
            }

            Debug.Log("Adjust: " + coeff);

            int bossPower = 0;
            int totalPower = 0;

            for (int i = totalArmy.Count - 1; i >= 0; i--)
            {
                totalPower += totalArmy[i].power;

                if (totalArmy[i].creature.metadata.isBoss)
                {
                    bossPower += totalArmy[i].power;
                }
            }

            int powerToAdjust = Mathf.RoundToInt(Mathf.Abs(coeff - 1) * totalPower);

            if (powerToAdjust % 20 != 0)
            {
                powerToAdjust += 20 - powerToAdjust % 20;
            }

            if (bossPower > 0)
            {
                // Boss share example: with 80 to adjust and boss power 200 out of 500, floor(80 ×
                // 0.4) = 32 goes to bosses and 48 is left for regular stacks.
                int powerToAdjustBossPart = Mathf.Min(powerToAdjust, Mathf.FloorToInt(powerToAdjust * (bossPower / (float)totalPower)));

                powerToAdjust -= powerToAdjustBossPart;

                int powerToAdjustBoss = powerToAdjustBossPart;

                for (int i = totalArmy.Count - 1; i >= 0; i--)
                {
                    var stack = totalArmy[i];

                    if (!stack.creature.metadata.isBoss)
                    {
                        continue;
                    }

                    var power = stack.power;
                    // Each boss takes its power-proportional slice of the boss share, capped by
                    // what is still unspent. Amounts lost to flooring stay in powerToAdjustBoss
                    // and are returned to powerToAdjust after the loop.
                    var powerToAdjustBossLocal = Mathf.Min(powerToAdjustBoss, Mathf.FloorToInt(powerToAdjustBossPart * (power / (float)bossPower)));

                    powerToAdjustBoss -= powerToAdjustBossLocal;

                    // The division is done in float. For example, a boss slice of 32 on a stack of
                    // power 200 gives 1.16 when growing and 0.84 when shrinking.
                    var coeffLocal = (1 + Mathf.Sign(coeff - 1) * powerToAdjustBossLocal / stack.power);

                    // Max and current hit points both get the scaled value, and leadership is
                    // scaled the same way. Each is floored with a minimum of 1, so with factor
                    // 1.16, 500 hit points become 580.
                    stack.creature.attributes.maxHitPoints = stack.hitPoints = Mathf.Max(1, Mathf.FloorToInt(coeffLocal * stack.creature.attributes.maxHitPoints));
                    stack.creature.metadata.leadership = Mathf.Max(1, Mathf.FloorToInt(coeffLocal * stack.creature.metadata.leadership));
                }

                powerToAdjust += powerToAdjustBoss;
            }

            if (powerToAdjust == 0)
            {
                return;
            }

            // Growth loop: each pass picks, among stacks that are not bosses and lack the
            // "SingleUnit" key, the one with the lowest power whose leadership still fits the
            // budget. Ties go to the cheaper leadership. One unit is added and its leadership
            // paid, until no stack fits.
            if (coeff > 1)
            {
                while (true)
                {
                    int maxIndex = -1;
                    int maxInitiative = -1;
                    int leadershipCost = -1;

                    for (int i = totalArmy.Count - 1; i >= 0; i--)
                    {
                        var stack = totalArmy[i];

                        if (stack.scriptData.ContainsKey("SingleUnit") || stack.creature.metadata.isBoss)
                        {
                            continue;
                        }

                        var leadership = stack.creature.metadata.leadership;

                        if (leadership > powerToAdjust)
                        {
                            continue;
                        }

                        var initiative = stack.power;

                        if (maxIndex == -1 || initiative < maxInitiative || initiative == maxInitiative && leadership < leadershipCost)
                        {
                            maxIndex = i;
                            maxInitiative = initiative;
                            leadershipCost = leadership;
                        }
                    }

                    if (maxIndex == -1)
                    {
                        break;
                    }

                    // Leadership is the cost per unit. For example, with one eligible stack of
                    // leadership 20 and a budget of 48, two units are added and 8 stays unspent.
                    powerToAdjust -= leadershipCost;

                    totalArmy[maxIndex].count++;
                }
            }
            else
            {
                // Shrink loop, mirroring growth: each pass picks the eligible stack with the
                // highest power, with ties going to the higher leadership, and removes one unit
                // while its leadership fits the remaining budget.
                while (true)
                {
                    int minIndex = -1;
                    int minInitiative = -1;
                    int leadershipRestore = -1;

                    for (int i = totalArmy.Count - 1; i >= 0; i--)
                    {
                        var stack = totalArmy[i];

                        if (stack.scriptData.ContainsKey("SingleUnit") || stack.creature.metadata.isBoss)
                        {
                            continue;
                        }

                        var leadership = stack.creature.metadata.leadership;

                        // Stacks with one unit or fewer are passed over, so shrinking never
                        // removes a stack's last unit.
                        if (leadership > powerToAdjust || stack.count <= 1)
                        {
                            continue;
                        }

                        var initiative = stack.power;

                        if (minIndex == -1 || initiative > minInitiative || initiative == minInitiative && leadership > leadershipRestore)
                        {
                            minIndex = i;
                            minInitiative = initiative;
                            leadershipRestore = leadership;
                        }
                    }

                    if (minIndex == -1)
                    {
                        break;
                    }

                    powerToAdjust -= leadershipRestore;

                    totalArmy[minIndex].count--;
                }

            }
        }

    }
}
