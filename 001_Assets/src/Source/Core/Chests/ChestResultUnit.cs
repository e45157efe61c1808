/*
 * Creature reward that grants level units of one creature. The premium and small premium variants
 * differ only in their type string, which ChestResult.FromJson reads to rebuild the matching
 * class.
 */
using LitJson;

namespace BravelandOnline.Core
{
    public class ChestResultUnit : ChestResult
    {
        public CreatureMetadata creature { get; private set; }

        public int level { get; private set; }

        public ChestResultUnit(CreatureMetadata creature, int level = 1)
        {
            this.creature = creature;
            this.level = level;
        }

        public override string type
        {
            get { return "unit"; }
        }

        public override PPSpriteBundle iconBundle
        {
            get { return creature.iconSpriteBundle; }
        }

        public override string iconSprite
        {
            get { return creature.iconSprite; }
        }

        public override string GetText()
        {
            // Shows level as a multiplier, e.g. "x3" for level 3.
            return creature.title + " x" + level;
        }

        public override void Apply()
        {
            Player.current.AddUnits(creature, level);
        }

        public override JObject ToJson()
        {
            var json = base.ToJson();
            // Stored by className, which FromJson resolves with CreatureMetadata.Find.
            json.Add("creature", creature.className);
            json.Add("level", level);
            return json;
        }
    }

    /// <summary>
    /// Behaves like ChestResultUnit; only the type string differs.
    /// </summary>
    public class ChestResultUnitPremium : ChestResultUnit
    {
        public ChestResultUnitPremium(CreatureMetadata creature, int level) : base(creature, level)
        {
        }

        public override string type
        {
            get { return "unitPremium"; }
        }
    }

    public class ChestResultUnitPremiumSmall : ChestResultUnit
    {
        public ChestResultUnitPremiumSmall(CreatureMetadata creature, int level) : base(creature, level)
        {
        }

        public override string type
        {
            get { return "unitPremiumSmall"; }
        }
    }
}
