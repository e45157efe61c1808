/*
 * Display side of the creature offer popup. ShowCreature clones a creature's metadata and places
 * it in displayContainer on this popup's layer, with its opacity linked to the popup's. It then
 * starts a demo coroutine when the name appears in Demos. The static and instance helpers animate
 * a target being hit, fading, slowed or shot, and move effects between two points for the demos to
 * combine. OnClose shuts off the yeti trail and tail effects before the base close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BravelandOnline {
public abstract partial class CreatureOfferAnimationPopup : IapSupportPopup {

	/// <summary>
	/// Maps a creature name to its demo coroutine; a name not listed shows the creature without an
	/// animation.
	/// </summary>
	static readonly Dictionary<string, Func<CreatureOfferAnimationPopup, Creature, IEnumerator>> Demos =
		new Dictionary<string, Func<CreatureOfferAnimationPopup, Creature, IEnumerator>> {
			{ "Bat", (p, c) => p.BatAnimation(c) },
			{ "Wizard", (p, c) => p.WizardAnimation(c) },
			{ "Calypso", (p, c) => p.CalypsoAnimation(c) },
			{ "Thorn", (p, c) => p.ThornAnimation(c) },
			{ "Hunter", (p, c) => p.HunterAnimation(c) },
			{ "Barbarian", (p, c) => p.BarbarianAnimation(c) },
			{ "Cannoneer", (p, c) => p.CannoneerAnimation(c) },
			{ "Arbalester", (p, c) => p.ArbalesterAnimation(c) },
			{ "Ogre", (p, c) => p.OgreAnimation(c) },
			{ "Ent", (p, c) => p.EntAnimation(c) },
			{ "Yeti", (p, c) => p.YetiAnimation(c) },
			{ "Monk", (p, c) => p.MonkAnimation(c) },
			{ "GhostDreadful", (p, c) => p.GhostDreadfulAnimation(c) },
		};

	public const string ViewPath = "Prefabs/CreatureOfferPopup";

	public Transform displayContainer;

	/// <summary>
	/// Yeti effect handles, kept so that OnClose can stop them.
	/// </summary>
	AnimationBase _yetiTail;
	AnimationBase _yetiTail2;
	TrailRenderer _yetiTrail;
	TrailRenderer _yetiTrail2;

	public Creature creature { get; private set; }

	public static CreatureOfferAnimationPopup SpawnOffers() {
		return (CreatureOfferAnimationPopup)Spawn(Resources.Load<Popup>(ViewPath));
	}

	protected void ShowCreature(string creatureName) {
		// Works on a clone, so the loaded metadata asset itself is not changed.
		CreatureMetadata meta = Instantiate(CreatureMetadata.Find(creatureName));
		creature = meta.creature;
		MakeFigure(creature, meta, new Vector3(0f, 0f, -1f));
		// MakeFigure starts the figure at 0, so the shown creature is made fully visible at once.
		creature.opacityController.opacityController.opacity = 1f;
		creature.Look(false);
		Func<CreatureOfferAnimationPopup, Creature, IEnumerator> demo;
		if (Demos.TryGetValue(creatureName, out demo)) {
			StartCoroutine(demo(this, creature));
		}
	}

	/// <summary>
	/// Chains two opacity controllers. The one on the creature holds a controller on the metadata
	/// object, which is linked to this popup's controller, so popup fades reach the figure.
	/// </summary>
	void MakeFigure(Creature figure, CreatureMetadata meta, Vector3 position) {
		figure.opacityController = figure.gameObject.AddComponent<PPOpacityController>();
		figure.SetOpacityController(figure.opacityController);
		figure.opacityController.opacityController = meta.gameObject.AddComponent<PPOpacityController>();
		figure.opacityController.opacityController.opacityController = opacityController;
		figure.opacityController.opacityController.opacity = 0f;
		meta.transform.AttachTo(displayContainer, position);
		// Applied recursively to every child so the whole figure shares the popup's layer.
		SetLayer(meta.transform, gameObject.layer);
		figure.SetIdle();
	}

	void MakeEnemy(Creature enemy, CreatureMetadata enemyMeta, Vector3 position) {
		MakeFigure(enemy, enemyMeta, position);
		// Enemies face the opposite way from the shown creature, which uses Look(false).
		enemy.Look(true);
	}

	static void SetLayer(Transform tr, int layer) {
		tr.gameObject.layer = layer;
		foreach (Transform child in tr) {
			SetLayer(child, layer);
		}
	}

	/// <summary>
	/// Every enemy death uses the barbarian death routine.
	/// </summary>
	static IEnumerator MakeDead(Creature enemy) {
		return BarbarianMakeDead(enemy);
	}

	static IEnumerator EnemyDamaged(Creature enemy) {
		Transform tr = enemy.transform;
		Vector3 position = tr.localPosition;
		float time = 0.3f;
		for (float t = 0f; t < time; t += Time.deltaTime) {
			// Three side-to-side cycles of ±6 units over 0.3 s, since sin(t/0.3*6π) completes
			// three periods; the start position is then restored.
			tr.localPosition = position + new Vector3(Mathf.Sin(t / time * Mathf.PI * 6f) * 6f, 0f, 0f);
			yield return null;
		}
		tr.localPosition = position;
	}

	static IEnumerator EnemyHide(Creature enemy, PPOpacityController extra) {
		float time = 0.5f;
		for (float t = 0f; t < time; t += Time.deltaTime) {
			// Fades linearly to 0 over 0.5 s. extra fades alongside the enemy but is reset to
			// fully opaque at the end.
			enemy.opacityController.opacityController.opacity = 1f - (t / time);
			if (extra) {
				extra.opacity = 1f - (t / time);
			}
			yield return null;
		}
		enemy.opacityController.opacityController.opacity = 0f;
		if (extra) {
			extra.opacity = 1f;
		}
	}

	static IEnumerator VampCoroutine(AnimationBase vamp) {
		vamp.gameObject.SetActive(true);
		vamp.Play();
		while (!vamp.isFinished) {
			yield return null;
		}
		vamp.gameObject.SetActive(false);
	}

	IEnumerator CannoneerStunnedShot(ClipProjectile projectile, Creature c, Creature enemy) {
		Transform tr = projectile.transform;
		Vector3 from = tr.localPosition;
		// Aims at the enemy's position in c's local space, raised by half its visual height, with
		// from.z added to the depth.
		Vector3 to = c.transform.InverseTransformPoint(enemy.transform.position) + new Vector3(0f, enemy.visualHeight * 0.5f, from.z);
		projectile.Show();
		float time = 0.3f;
		for (float t = 0f; t < time; t += Time.deltaTime) {
			tr.localPosition = Vector3.Lerp(from, to, t / time);
			yield return null;
		}
		projectile.Hide();
		// Hidden and returned to its start so the same projectile can fire again.
		tr.localPosition = from;
		yield return StartCoroutine(EnemyDamaged(enemy));
	}

	IEnumerator ArbalesterShootCoroutine(SimpleClipAnimation projectile, Vector3 from, Vector3 to, Creature enemy, string fire) {
		Transform tr = projectile.transform;
		projectile.Play();
		float time = 0.2f;
		for (float t = 0f; t < time; t += Time.deltaTime) {
			tr.localPosition = Vector3.Lerp(from, to, t / time);
			yield return null;
		}
		tr.localPosition = from;
		// Only the "!fire3" shot kills; any other shot just shakes the enemy.
		yield return StartCoroutine(fire == "!fire3" ? MakeDead(enemy) : EnemyDamaged(enemy));
	}

	static IEnumerator ArbalesterAimCoroutine(Vector3 from, Vector3 to, AnimationBase aim) {
		yield return MoveEffect(from, to, aim, 0.2f);
	}

	static IEnumerator WizardAimCoroutine(Vector3 from, Vector3 to, AnimationBase aim) {
		yield return MoveEffect(from, to, aim, 0.3f);
	}

	/// <summary>
	/// Moves for the given time, snaps exactly to the target, then stays visible until the clip
	/// finishes.
	/// </summary>
	static IEnumerator MoveEffect(Vector3 from, Vector3 to, AnimationBase effect, float time) {
		Transform tr = effect.transform;
		effect.gameObject.SetActive(true);
		effect.Play();
		for (float t = 0f; t < time; t += Time.deltaTime) {
			tr.localPosition = Vector3.Lerp(from, to, t / time);
			yield return null;
		}
		tr.localPosition = to;
		while (!effect.isFinished) {
			yield return null;
		}
		effect.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows the boot and arrow markers through the hit and one second more, then hides them and
	/// fades the enemy if hide is set.
	/// </summary>
	IEnumerator MakeSlow(Creature enemy, PPSprite boot, PPSprite arrow, bool hide) {
		boot.opacity = 1f;
		arrow.opacity = 1f;
		yield return StartCoroutine(EnemyDamaged(enemy));
		yield return new WaitForSeconds(1f);
		boot.opacity = 0f;
		arrow.opacity = 0f;
		if (hide) {
			yield return StartCoroutine(EnemyHide(enemy, null));
		}
	}

	protected override void OnClose() {
		// These handles may be unset, so each one is checked before use.
		if (_yetiTrail) {
			_yetiTrail.gameObject.SetActive(false);
		}
		if (_yetiTrail2) {
			_yetiTrail2.gameObject.SetActive(false);
		}
		if (_yetiTail) {
			_yetiTail.Stop();
		}
		if (_yetiTail2) {
			_yetiTail2.Stop();
		}
		base.OnClose();
	}
}
}
