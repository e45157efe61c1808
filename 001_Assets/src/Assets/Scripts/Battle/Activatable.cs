/*
 * Base for passable placeables that a creature stack can activate. By default any living stack may
 * activate; Activate runs as a coroutine given the animation sequence and the activating stack.
 */
using System.Collections;

public abstract class Activatable : Placeable
{
	public bool markAsTarget = true;

	public string helpId;

	public string creatureSwf;

	public string assetName;

	public PPSpriteBundle iconSpriteBundle;

	public string iconSprite;

	protected Activatable()
	{
		isPassable = true;
	}

	public virtual bool CanActivate(CreatureStack stack)
	{
		return stack && !stack.isDead;
	}

	public abstract IEnumerator Activate(AnimationSequence animationSequence, CreatureStack stack);
}
