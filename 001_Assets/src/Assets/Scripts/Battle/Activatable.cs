using System.Collections;

/// <summary>
/// A placeable that acts on the stack coming onto its tile (a trap, a spike); the battle shows its help once.
/// </summary>
public abstract class Activatable : Placeable
{
	/// <summary>Whether the action map marks its tile for the moving stack, and a stack walking over it stops there.</summary>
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

	/// <summary>Acts on the stack that has come onto the tile; the animations go into the sequence.</summary>
	public abstract IEnumerator Activate(AnimationSequence animationSequence, CreatureStack stack);
}
