/// <summary>
/// An animation that an AnimationSequence plays and waits for.
/// </summary>
public interface IAnimation
{
	bool isFinished { get; }

	void ReleaseAnimationSequence(AnimationSequence animationSequence);
}
