/// <summary>
/// Casted stack effect that raises initiative by initiativeIncrease for each active application.
/// CreateEffect returns the shared Effect, and CreateEffectCookie returns a new Cookie per
/// application. Each cookie counts down its own turns, and Affect adds one increase per cookie, so
/// stacking is linear.
/// </summary>
public class InspirationEffect : CreatureStackEffectBuilder
{
    /// <summary>
    /// Effect and Cookie both report this fixed id regardless of className, which keeps them
    /// paired.
    /// </summary>
    public const string Id = "Inspiration";

    /*****************************************************************************/
    public int initiativeIncrease;
    /// <summary>
    /// Copied into each cookie's turnsLeft. 1 lasts a single turn, and 0 or less is over
    /// immediately.
    /// </summary>
    public int turns = 1;

    /*****************************************************************************/
    public InspirationEffect()
    {
    }

    /*****************************************************************************/
    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    /*****************************************************************************/
    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        // Always marked Positive. The cookie needs no builder reference since its id is constant.
        return new Cookie
        {
            indication = CreatureStackEffectIndication.Positive,
            turnsLeft = turns,
        };
    }

    /*****************************************************************************/
    private class Effect : CreatureStackEffect<InspirationEffect, Cookie>
    {
        /*************************************************************************/
        public Effect(InspirationEffect builder) : base(builder)
        {
        }

        /*************************************************************************/
        public override string id
        {
            get
            {
                return Id;
            }
        }

        /*************************************************************************/
        public override CreatureStackEffectType type
        {
            get
            {
                return CreatureStackEffectType.Casted;
            }
        }

        /*************************************************************************/
        public override void Affect(CreatureAttributes attributes)
        {
            // One addition per cookie: increase 2 with 3 cookies adds 6, and with no cookies
            // nothing is added.
            for (int i = cookies.Count - 1; i >= 0; --i)
            {
                attributes.initiative += builder.initiativeIncrease;
            }
        }
    }

    /*****************************************************************************/
    private class Cookie : CumulativeCreatureStackEffectCookie
    {
        /*************************************************************************/
        public int turnsLeft;

        /*************************************************************************/
        public override string id
        {
            get
            {
                return Id;
            }
        }

        /*************************************************************************/
        public override void OnNewTurn()
        {
            // Each new turn takes one off; IsOver reports the end once it reaches zero.
            turnsLeft--;
        }

        /*************************************************************************/
        public override bool IsOver()
        {
            return turnsLeft <= 0;
        }
    }
}
