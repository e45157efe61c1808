/*
 * Base for a battle state whose Logic coroutine runs against the assigned scene.
 */
using System.Collections;

public abstract class BattleStateBase
{
    public BattleScene scene;
    public abstract IEnumerator Logic(bool newCreature);
}
