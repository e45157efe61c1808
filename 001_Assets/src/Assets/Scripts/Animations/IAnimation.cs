/// <summary>
/// An animation that an AnimationSequence plays and waits for: played by an owner stack at a target tile, it reports the
/// events of its moments (such as the hit of an attack) and when it is finished.
/// </summary>
public interface IAnimation
{
	bool isFinished { get; }

	string currentEvent { get; }

	void SetAnimationSequence(AnimationSequence animationSequence);

	void ReleaseAnimationSequence(AnimationSequence animationSequence);

	void SetOwner(CreatureStack stack);

	void SetTarget(FieldTile tile);

	void Play();

	void Stop();
}
