/*
 * Value type for one battle choice: a decision type plus, depending on that type, a target tile
 * index, an action index or a spell name. Factory methods and static presets build the values.
 * ReadJson and WriteJson map them to the JSON keys "t", "tx", "ty", "i" and "s". GetAction and
 * GetTarget resolve a decision against a BattleScene so that Verify can check it. Equality and
 * hashing use all four properties, so decisions compare as values.
 */
using System;

using BravelandOnline;

using LitJson;

using RalteNex;

public struct BattleDecision : IEquatable<BattleDecision>
{
    /// <summary>
    /// None is the default value. ReadJson returns it for any type it does not handle.
    /// </summary>
    public static readonly BattleDecision None = default(BattleDecision);
    public static readonly BattleDecision Nop = new BattleDecision { type = BattleDecisionType.Nop };
    public static readonly BattleDecision Wait = new BattleDecision { type = BattleDecisionType.Wait };
    public static readonly BattleDecision Defend = new BattleDecision { type = BattleDecisionType.Defend };
    public static readonly BattleDecision Exit = new BattleDecision { type = BattleDecisionType.Exit };
    /// <summary>
    /// Lose carries the CancelBattle type and EndTurn carries Skip; these preset names differ from
    /// their type names.
    /// </summary>
    public static readonly BattleDecision Lose = new BattleDecision { type = BattleDecisionType.CancelBattle };
    public static readonly BattleDecision EndTurn = new BattleDecision { type = BattleDecisionType.Skip };
    public static readonly BattleDecision EndBattle = new BattleDecision { type = BattleDecisionType.EndBattle };

    /// <summary>
    /// Тип решения.
    /// </summary>
    public BattleDecisionType type { get; private set; }

    /// <summary>
    /// Имя класса дейтсвия.
    /// </summary>
    public string name { get; private set; }

    /// <summary>
    /// Индекс действия.
    /// </summary>
    public int index { get; private set; }

    /// <summary>
    /// Null when the decision has no tile. A SpellAction may be built with or without one.
    /// </summary>
    public IntVector2? target { get; private set; }

    /// <summary>
    /// Round-trips WriteJson for Move, DefaultAction, SpecialAction, SpellAction and Activate.
    /// Wait, Defend, Exit and CancelBattle come back as their presets, since only "t" is stored for
    /// them. Nop, Skip, EndBattle and Kill come back as None.
    /// </summary>
    public static BattleDecision ReadJson(JObject json)
    {
        var type = (BattleDecisionType)json.Int("t");

        switch (type)
        {
            case BattleDecisionType.Move:
                return Move(new IntVector2(json.Int("tx"), json.Int("ty")));

            case BattleDecisionType.Wait:
                return Wait;

            case BattleDecisionType.Defend:
                return Defend;

            case BattleDecisionType.Exit:
                return Exit;

            case BattleDecisionType.CancelBattle:
                return Lose;

            case BattleDecisionType.DefaultAction:
                return DefaultAction(new IntVector2(json.Int("tx"), json.Int("ty")));

            case BattleDecisionType.SpecialAction:
                return SpecialAction(json.Int("i"), new IntVector2(json.Int("tx"), json.Int("ty")));

            // A SpellAction is read as untargeted unless both "tx" and "ty" are present.
            case BattleDecisionType.SpellAction:
                JValue txJson, tyJson;

                if (!json.TryGetValue("tx", out txJson) || !json.TryGetValue("ty", out tyJson))
                {
                    return SpellAction(json.String("s"), null);
                }

                return SpellAction(json.String("s"), new IntVector2(txJson.Int(), tyJson.Int()));

            case BattleDecisionType.Activate:
                return Activate(new IntVector2(json.Int("tx"), json.Int("ty")));
        }

        return None;
    }

    /// <summary>
    /// Writes "t" for every type and returns true only for types that store extra fields. Move,
    /// DefaultAction, SpecialAction and Activate read target.Value, which throws if target is null,
    /// so those types need a target.
    /// </summary>
    public bool WriteJson(JObject json)
    {
        var type = this.type;

        json["t"] = (int)type;

        switch (type)
        {
            case BattleDecisionType.Move:
                json["tx"] = this.target.Value.x;
                json["ty"] = this.target.Value.y;
                return true;

            case BattleDecisionType.DefaultAction:
                json["tx"] = this.target.Value.x;
                json["ty"] = this.target.Value.y;
                return true;

            case BattleDecisionType.SpecialAction:
                json["i"] = this.index;
                json["tx"] = this.target.Value.x;
                json["ty"] = this.target.Value.y;
                return true;

            case BattleDecisionType.SpellAction:
                json["s"] = this.name;

                if (this.target != null)
                {
                    json["tx"] = this.target.Value.x;
                    json["ty"] = this.target.Value.y;
                }

                return true;

            case BattleDecisionType.Activate:
                json["tx"] = this.target.Value.x;
                json["ty"] = this.target.Value.y;
                return true;
        }

        return false;
    }

    public static BattleDecision Move(IntVector2 target)
    {
        return new BattleDecision
        {
            type = BattleDecisionType.Move,
            target = target
        };
    }

    public static BattleDecision DefaultAction(IntVector2 target)
    {
        return new BattleDecision
        {
            type = BattleDecisionType.DefaultAction,
            target = target
        };
    }

    public static BattleDecision SpecialAction(int index, IntVector2 target)
    {
        return new BattleDecision
        {
            type = BattleDecisionType.SpecialAction,
            index = index,
            target = target
        };
    }

    public static BattleDecision SpellAction(string name, IntVector2? target)
    {
        return new BattleDecision
        {
            type = BattleDecisionType.SpellAction,
            name = name,
            target = target
        };
    }

    public static BattleDecision Activate(IntVector2 target)
    {
        return new BattleDecision
        {
            type = BattleDecisionType.Activate,
            target = target
        };
    }

    /// <summary>
    /// Kill is the only factory with an optional target. ReadJson does not rebuild it, and
    /// WriteJson stores only its type.
    /// </summary>
    public static BattleDecision Kill(IntVector2? target = null)
    {
        return new BattleDecision { type = BattleDecisionType.Kill, target = target };
    }

    /// <summary>
    /// A decision that resolves to no action, such as Move or Wait, passes. Otherwise the action
    /// must be available and must accept the target tile, which is null for an untargeted decision.
    /// </summary>
    public bool Verify(BattleScene scene)
    {
        ActionBase action = GetAction(scene);

        return !action || (action.IsAvailable() && action.CanTarget(GetTarget(scene)));
    }

    public ActionBase GetAction(BattleScene scene)
    {
        switch (type)
        {
            case BattleDecisionType.Defend:
                return scene.defenseSpell;

            case BattleDecisionType.DefaultAction:
                // DefaultAction and SpecialAction read from scene.currentStack, so they resolve
                // only while a stack is current.
                return scene.currentStack.creature.GetDefaultAction();

            case BattleDecisionType.SpecialAction:
                var specialActions = scene.currentStack.creature.specialActions;

                // An index outside the creature's special actions, or a creature with none, gives
                // no action.
                if (specialActions == null || this.index < 0 || this.index >= specialActions.Length)
                {
                    return null;
                }

                return specialActions[this.index];

            case BattleDecisionType.SpellAction:
                // A spell decision is resolved by name on the player whose turn it currently is.
                return scene.currentPlayer.FindSpell(this.name);
        }

        return null;
    }

    public FieldTile GetTarget(BattleScene scene)
    {
        // Converts the stored index to a tile through the field; untargeted decisions give null.
        return this.target != null ? scene.field.GetTileAtIndex(this.target.Value) : null;
    }

    public bool Equals(BattleDecision other)
    {
        // All four properties must match, so two SpellActions that differ only in target are
        // unequal.
        return type == other.type && index == other.index && name == other.name && target == other.target;
    }

    public override bool Equals(object obj)
    {
        if (obj == null || !(obj is BattleDecision))
        {
            return false;
        }

        return Equals((BattleDecision)obj);
    }

    public override int GetHashCode()
    {
        // XORs the hashes of the same four properties that Equals compares, so equal decisions
        // always hash equally.
        return type.GetHashCode() ^ index ^ (name != null ? name.GetHashCode() : 0) ^ target.GetHashCode();
    }

    public static bool operator ==(BattleDecision a, BattleDecision b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(BattleDecision a, BattleDecision b)
    {
        return !a.Equals(b);
    }
}
