/// <summary>
/// Contract for anything that takes a turn in battle: it reports its owners, ordering keys and
/// expiry, and brackets its turn with StartTurn and FinishTurn.
/// </summary>
public interface IBattleSceneActor
{
	BattleSceneActorType type { get; }

	string name { get; }

	BattlePlayerBase player { get; }

	BattlePlayerBase startPlayer { get; }

	bool expired { get; }

	int initiative { get; }

	bool isWaitingOrder { get; }

	int speedOrder { get; }

	int powerOrder { get; }

	int randomOrder { get; }

	void StartTurn();

	void FinishTurn();
}

public enum BattleSceneActorType
{
	Creature,
	InstantCreature
}
