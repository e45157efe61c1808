/// <summary>
/// Wraps a creature stack as a one-shot battle actor whose name, owners and ordering values come
/// from the stack. It never waits, and it reports expired once FinishTurn has run or the stack is
/// gone or dead.
/// </summary>
public class InstantCreatureActor : IBattleSceneActor
{
	private bool _finished;

	public InstantCreatureActor(CreatureStack stack)
	{
		this.stack = stack;
	}

	public CreatureStack stack { get; private set; }

	public BattleSceneActorType type => BattleSceneActorType.InstantCreature;

	public string name => stack.name;

	public BattlePlayerBase player => stack.player;

	public BattlePlayerBase startPlayer => stack.startPlayer;

	public bool expired => _finished || !stack || stack.isDead;

	public int initiative => stack.initiative;

	public bool isWaitingOrder => false;

	public int speedOrder => stack.speedOrder;

	public int powerOrder => stack.powerOrder;

	public int randomOrder => stack.randomOrder;

	public void StartTurn()
	{
		stack.InitializeTurn();
	}

	public void FinishTurn()
	{
		_finished = true;
	}
}
