/*
 * Checks the two effect wrappers that instantiate a Resources prefab under their own object.
 * ParticleReference passes its layer down and plays or stops on call. FXReference runs the effect
 * only while its opacity controller is at exactly 1.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	public class FxTests
	{
		[Fact]
		public void ParticleReferencePlaysItsEffectUnderTheObject()
		{
			TestEngine.Start();
			var fx = new GameObject("Hit") { layer = 8 }.AddComponent<ParticleReference>();
			fx.reference = Resources.Load<GameObject>("FX/TestSparks");
			EngineLoop.Frame();
			var sparks = fx.transform.GetChild(0);
			// The instance under the object takes the object's layer 8.
			Assert.Equal(8, sparks.gameObject.layer);
			Assert.False(fx.IsAlive());

			fx.Play();
			Assert.True(sparks.GetComponent<ParticleSystem>().isPlaying);
			fx.Stop();
			Assert.False(fx.IsAlive());
		}

		[Fact]
		public void FXReferencePlaysItsEffectOnlyAtFullOpacity()
		{
			TestEngine.Start();
			var panel = new GameObject("Panel").AddComponent<PPOpacityController>();
			panel.opacity = 0.5f;
			var fx = new GameObject("Glow").AddComponent<FXReference>();
			fx.reference = Resources.Load<GameObject>("FX/TestSparks");
			fx.playOnAwake = true;
			fx.opacityController = panel;
			EngineLoop.Frame();
			var particles = fx.GetComponentInChildren<ParticleSystem>();
			var trail = fx.GetComponentInChildren<TrailRenderer>();
			Assert.False(particles.isPlaying);
			Assert.False(trail.enabled);

			panel.opacity = 1;
			Assert.True(particles.isPlaying);
			Assert.True(trail.enabled);
			// Any opacity below 1, here 0.9, stops the particles and hides the trail again, right
			// inside the setter.
			panel.opacity = 0.9f;
			Assert.False(particles.isPlaying);
			Assert.False(trail.enabled);
		}
	}
}
