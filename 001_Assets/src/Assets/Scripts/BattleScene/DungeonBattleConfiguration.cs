/*
 * Builds a dungeon battle's setup from dungeon data: campaign, battle, scene, the triggering node
 * and event, and the enemy army. The army is either the saved list passed in or one built from the
 * data's unit entries. It is then spread into a formation that GetEnemySlot reads back by slot
 * index. GetEnemyArmyLog writes the same list out as id and count pairs.
 */
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using RalteNex;

namespace BravelandOnline
{
    public abstract class DungeonBattleConfiguration : BattleConfiguration
    {
        protected string _campaign;
        protected string _battle;

        private readonly List<BattleSlotConfiguration> _enemy;
        private readonly Formation _enemyFormation;

        protected DungeonBattleConfiguration(DungeonData data, NodeEvent ev, List<BattleSlotConfiguration> savedEnemy)
        {
            _campaign = data.campaign;
            _battle = data.battle;
            scene = data.scene;
            if (ev != null)
            {
                nodeName = ev.node ? ev.node.name : null;
                eventName = ev.eventName;
            }

            // A saved list is used as given, and the data's enemy entries are then ignored. Only
            // when it is null is a new list built, skipping unknown types and counts of zero or
            // less.
            _enemy = savedEnemy;
            if (_enemy == null)
            {
                _enemy = new List<BattleSlotConfiguration>();
                for (int i = 0; data.enemy != null && i < data.enemy.Length; i++)
                {
                    var meta = CreatureMetadata.Find(data.enemy[i].type);
                    if (meta && data.enemy[i].count > 0)
                        _enemy.Add(new BattleSlotConfiguration { creature = meta, count = data.enemy[i].count });
                }
            }
            _enemyFormation = MakeFormation(_enemy);
        }

        public override string category
        {
            get { return "Dungeon"; }
        }

        public string nodeName { get; private set; }

        public string eventName { get; private set; }

        public override bool GetEnemySlot(int index, out BattleSlotConfiguration slot)
        {
            // Slots past the formation and empty slots hold -1 and produce a default slot with
            // false.
            var unit = index < _enemyFormation.slotCount ? _enemyFormation[index] : -1;
            if (unit < 0)
            {
                slot = new BattleSlotConfiguration();
                return false;
            }
            slot = _enemy[unit];
            return true;
        }

        public JArray GetEnemyArmyLog()
        {
            var log = new JArray(_enemy.Count);
            for (int i = 0; i < _enemy.Count; i++)
                log.Add(new JObject(2) { { "id", _enemy[i].creature.className }, { "count", _enemy[i].count } });
            return log;
        }

        protected static Formation MakeFormation(List<BattleSlotConfiguration> army)
        {
            var slots = new int[BattlePlayerBase.SlotCount];
            for (int i = 0; i < slots.Length; i++)
                slots[i] = -1;

            // Units alternate around the middle slot. With 7 slots, unit 0 goes to slot 3, unit 1
            // to 2, unit 2 to 4, unit 3 to 1 and unit 4 to 5. Units beyond the slot count are
            // dropped.
            var middle = slots.Length / 2;
            for (int i = 0; i < army.Count && i < slots.Length; i++)
            {
                var offset = (i + 1) / 2;
                slots[i % 2 == 1 ? middle - offset : middle + offset] = i;
            }
            return new Formation(slots);
        }
    }
}
