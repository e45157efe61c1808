/// <summary>
/// An extra turn for a stack that goes before every ordinary turn of the line (as a creature just brought into the battle).
/// </summary>
public class InstantCreatureActor : IBattleSceneActor
{
	private bool _finished;

	public InstantCreatureActor(CreatureStack stack)
	{
		this.stack = stack;
	}

	public CreatureStack stack { get; private set; }

	public BattleSceneActorType type
	{
		get { return BattleSceneActorType.InstantCreature; }
	}

	public string name
	{
		get { return stack.name; }
	}

	public BattlePlayerBase player
	{
		get { return stack.player; }
	}

	public BattlePlayerBase startPlayer
	{
		get { return stack.startPlayer; }
	}

	public bool expired
	{
		get { return _finished || !stack || stack.isDead; }
	}

	public int initiative
	{
		get { return stack.initiative; }
	}

	public bool isWaitingOrder
	{
		get { return false; }
	}

	public int speedOrder
	{
		get { return stack.speedOrder; }
	}

	public int powerOrder
	{
		get { return stack.powerOrder; }
	}

	public int randomOrder
	{
		get { return stack.randomOrder; }
	}

	public void StartTurn()
	{
		stack.InitializeTurn();
	}

	public void FinishTurn()
	{
		_finished = true;
	}
}
