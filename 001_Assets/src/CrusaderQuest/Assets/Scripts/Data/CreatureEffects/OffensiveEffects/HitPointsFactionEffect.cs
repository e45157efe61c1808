/*
 * Profession-keyed faction effect that scales maximum hit points by a signed percentage, with a
 * floor of 1.
 */
using UnityEngine;

public class HitPointsFactionEffect : FactionEffect
{
    private int _percent;
    public HitPointsFactionEffect(int percent, CreatureProfession profession) :
        base(profession)
    {
        _percent = percent;
    }
    public override void Affect(CreatureAttributes attributes)
    {
        // 200 with -30 gives 140. With -100 the result is 0, which is raised to 1.
        attributes.maxHitPoints =
            Mathf.Max(1, attributes.maxHitPoints +
            Mathf.RoundToInt(attributes.maxHitPoints * 0.01f * _percent));
    }
}
