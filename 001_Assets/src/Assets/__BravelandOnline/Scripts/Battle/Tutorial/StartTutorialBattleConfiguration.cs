/*
 * Battle configuration for the start tutorial. It gives no category, no player or enemy slots and
 * no auto-battle log. Its battle result is marked configured, with zero gold gained, zero gold
 * lost and zero experience.
 */
using LitJson;
using RalteNex;

namespace BravelandOnline
{
    public class StartTutorialBattleConfiguration : BattleConfiguration
    {
        public override string category
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Returns false with a default slot for every index, so no slot is offered on either side.
        /// </summary>
        public override bool GetPlayerSlot(int index, out BattleSlotConfiguration slot)
        {
            slot = default(BattleSlotConfiguration);
            return false;
        }

        public override bool GetEnemySlot(int index, out BattleSlotConfiguration slot)
        {
            slot = default(BattleSlotConfiguration);
            return false;
        }

        public override void ConfigureBattleResult(BattleScene scene)
        {
            BattleResult.isConfigured = true;
            BattleResult.goldMinus = 0;
            BattleResult.goldPlus = 0;
            BattleResult.xp = 0;
        }

        public override string FillAutoBattleLog(JObject log)
        {
            return null;
        }
    }
}
