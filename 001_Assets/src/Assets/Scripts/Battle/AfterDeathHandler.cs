/// <summary>
/// A delegate type that takes one CreatureStack, named target, and returns nothing.
/// </summary>
public delegate void AfterDeathHandler(CreatureStack target);
