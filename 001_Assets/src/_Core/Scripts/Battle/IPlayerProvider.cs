using System.Collections.Generic;

/// <summary>
/// Who leads one side of a battle: the hero's faction and level, its runes and the spells it knows.
/// </summary>
public interface IPlayerProvider
{
    CreatureFaction faction { get; }

    int level { get; }

    int runes { get; }

    IList<PlayerSpellData> spells { get; }

    int GetMaxRunes();

    int GetMaxRuneRecoveryRound();

    PlayerSpellData GetAvailableSpell(string name);
}
