/// <summary>
/// What happens once a stack has died, as an effect on it asks (counting a kill, bursting...).
/// </summary>
public delegate void AfterDeathHandler(CreatureStack target);
