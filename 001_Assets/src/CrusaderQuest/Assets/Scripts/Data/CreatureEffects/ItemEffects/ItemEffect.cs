/*
 * Base for equipment-driven stack effects. A subclass overrides CanAffect to choose which stacks
 * qualify, and any of the Affect hooks to change attributes or damage. CreateEffect wraps the item
 * effect in a private Effect that forwards each stack-effect callback to the matching hook,
 * dropping the damage type on the value hooks. Item effects use no cookies, report no indication
 * and are always active; by default they reach only the player's stacks.
 */
using RalteNex;

public class ItemEffect : CreatureStackEffectBuilder
{
    #region Properties
    /// <summary>
    /// Virtual auto-property; subclasses override the getter to compose text from their fields.
    /// </summary>
    public virtual string GetDescription { get; set; }

    /*************************************************************************/
    public static string GetTitleType(string template)
    {
        return Localization.GetMessage("CreatureAttributes." + template + ".Title");
    }
    #endregion

    /*************************************************************************/
    public int activatableLevelFrom;
    public int activatableLevelTo;


    /*************************************************************************/
    public ItemEffect()
    {
    }

    /*****************************************************************************/
    public override bool CanAffect(CreatureStack stack)
    {
        // Default filter that admits only the player's own stacks. Subclasses either chain to it
        // through base.CanAffect or replace it with their own side field.
        return stack.player.side == PlayerSide.Player;
    }

    /*************************************************************************/
    public virtual void Affect(CreatureStack target, CreatureAttributes attributes)
    {
    }

    /*************************************************************************/
    public virtual void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ref int value)
    {
    }

    /*************************************************************************/
    public virtual void AffectTakenDamageValue(CreatureStack source, ActionBase action, bool critical, ref int value)
    {
    }

    /*************************************************************************/
    public virtual void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage)
    {
    }

    /*************************************************************************/
    public virtual void AffectTakenDamage(CreatureStack source, ActionBase action, ref DamageInput damage)
    {
    }

    /*************************************************************************/
    public override CreatureStackEffect CreateEffect()
    {
        // Each call makes a new wrapper around this item effect.
        return new Effect(this);
    }

    /*************************************************************************/
    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        // Item effects keep no per-application state, so there is no cookie.
        return null;
    }

    /*************************************************************************/
    private class Effect : CreatureStackEffect
    {
        /*************************************************************************/
        private string _id;
        /// <summary>
        /// The item effect that every override below forwards to.
        /// </summary>
        private ItemEffect _effect;

        /*************************************************************************/
        public Effect(ItemEffect effect)
        {
            // Uses className when set and otherwise the wrapper's own type name, fixed at
            // construction.
            _id = effect.className.IfWhiteSpace(GetType().Name);
            _effect = effect;
        }

        /*************************************************************************/
        public override string id
        {
            get
            {
                return _id;
            }
        }

        /*************************************************************************/
        public override bool isActive
        {
            get
            {
                // Reports itself active unconditionally.
                return true;
            }
        }

        /*************************************************************************/
        public override CreatureStackEffectType type
        {
            get
            {
                // Reported as MechanicsHighlighted rather than Casted like the turn-based effects.
                return CreatureStackEffectType.MechanicsHighlighted;
            }
        }

        /*************************************************************************/
        public override CreatureStackEffectIndication GetIndication()
        {
            return CreatureStackEffectIndication.None;
        }

        /*************************************************************************/
        public override void Affect(CreatureAttributes attributes)
        {
            // Passes the base class's target member along, since item hooks take the stack
            // explicitly.
            _effect.Affect(target, attributes);
        }

        /*************************************************************************/
        public override void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ActionDamageType type, ref int value)
        {
            // The ActionDamageType argument is not passed on; item hooks see only the value and
            // the critical flag.
            _effect.AffectDealtDamageValue(action, target, critical, ref value);
        }

        /*************************************************************************/
        public override void AffectTakenDamageValue(CreatureStack source, ActionBase action, bool critical, ActionDamageType type, ref int value)
        {
            // As with dealt damage, the damage type stops here.
            _effect.AffectTakenDamageValue(source, action, critical, ref value);
        }

        /*************************************************************************/
        public override void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage)
        {
            // DamageInput goes by ref, so changes such as a scaled criticalPercent reach the
            // caller.
            _effect.AffectDealtDamage(action, target, ref damage);
        }

        /*************************************************************************/
        public override void AffectTakenDamage(CreatureStack source, ActionBase action, ref DamageInput damage)
        {
            _effect.AffectTakenDamage(source, action, ref damage);
        }
    }
}
