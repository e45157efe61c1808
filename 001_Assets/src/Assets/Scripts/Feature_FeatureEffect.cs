/// <summary>
/// Base effects for features: always active, null id, Mechanics type and no indication. The generic
/// variant keeps the feature that built it in a protected data property, set once in the
/// constructor.
/// </summary>
public abstract class CreatureFeatureEffect : CreatureStackEffect
{
    public override string id
    {
        get { return null; }
    }

    public override bool isActive
    {
        get { return true; }
    }

    public override CreatureStackEffectType type
    {
        get { return CreatureStackEffectType.Mechanics; }
    }

    public override CreatureStackEffectIndication GetIndication()
    {
        return CreatureStackEffectIndication.None;
    }
}

public abstract class CreatureFeatureEffect<T> : CreatureFeatureEffect where T: CreatureFeature
{
    public CreatureFeatureEffect(T data)
    {
        this.data = data;
    }

    protected T data
    {
        get; private set;
    }
}
