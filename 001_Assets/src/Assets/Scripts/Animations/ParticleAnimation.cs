/*
 * Plays a particle system with its children; finished once none are alive or it is missing.
 */
using UnityEngine;

public class ParticleAnimation : AnimationBase
{
	public ParticleSystem particles;

	public override bool isFinished => !particles || !particles.IsAlive(true);

	public override void Play()
	{
		if (particles)
		{
			particles.Play(true);
		}
	}

	public override void Stop()
	{
		if (particles)
		{
			particles.Stop(true);
		}
	}
}
