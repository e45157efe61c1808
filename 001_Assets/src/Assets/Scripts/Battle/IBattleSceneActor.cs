/// <summary>
/// Something that takes a turn in the battle's initiative line: a creature stack, or a stack's extra instant turn.
/// </summary>
public interface IBattleSceneActor
{
	BattleSceneActorType type { get; }

	string name { get; }

	BattlePlayerBase player { get; }

	BattlePlayerBase startPlayer { get; }

	/// <summary>Out of the line: dead, or its turn used up.</summary>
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
