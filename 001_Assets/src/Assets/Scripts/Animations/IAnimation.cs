/// <summary>
/// Contract for sequence-driven animations: polled for finish and event label, attached to
/// sequences, given owner and target.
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
