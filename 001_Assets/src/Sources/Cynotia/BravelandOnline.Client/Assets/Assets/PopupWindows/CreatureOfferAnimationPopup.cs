/*
 * Loops showcase scenes for creature offer popups, one coroutine per creature kind. Each scene
 * spawns its enemies and effect objects once, moves the creature into place, then repeats forever:
 * fade enemies in, play the creature's "e_unit_special" action and its effects, kill the enemies
 * and fade them out. Helper coroutines are started with StartCoroutine so several run side by
 * side, and the main loop yields on the returned Coroutine handles to wait for them before the
 * next pass. Enemy fades always write to the inner controller of the enemy's nested
 * opacityController chain.
 */
using System.Collections;
using RalteNex;
using UnityEngine;

namespace BravelandOnline {
public abstract partial class CreatureOfferAnimationPopup : IapSupportPopup {

	/// <summary>
	/// Walks the creature 150 units left once, then each pass fades one enemy in, dashes right,
	/// drains it through the special action and dashes back.
	/// </summary>
	IEnumerator BatAnimation(Creature c) {
		Transform tr = c.transform;
		Vector3 center = tr.localPosition;
		// The walk point is 150 units left of the start and the enemy is 150 units right, so they
		// stand 300 units apart.
		Vector3 walk = center + new Vector3(-150f, 0f);
		Vector3 enemyPos = center + new Vector3(150f, 0f);

		CreatureMetadata enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
		Creature enemy = enemyMeta.creature;
		MakeEnemy(enemy, enemyMeta, enemyPos);

		yield return null;
		yield return new WaitForSeconds(0.5f);

		c.Look(true);
		c.SetMoving();
		Vector3 pos = tr.localPosition;
		// Duration is distance over speed, so 150 units at a moveSpeed of 300 take 0.5 s.
		float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
		for (float t = 0f; t < time; t += Time.deltaTime) {
			tr.localPosition = Vector3.Lerp(center, walk, t / time);
			yield return null;
		}
		// The loop stops while t / time is still below 1, so the final position is set exactly
		// here.
		tr.localPosition = walk;
		c.Look(false);
		c.SetIdle();

		PPSprite tomb = Instantiate(Resources.Load<PPSprite>("Prefabs/Offers/TombOffer"));
		Utilities.AttachTo(tomb.transform, enemy.transform, new Vector3(150f, 8f, 1f));

		// Only the first pass fades the tomb in. After that it stays at full opacity while the
		// enemy fades in again each pass.
		bool isViewed = false;

		AnimationBase vamp = Instantiate(Resources.Load<ParticleAnimation>("Prefabs/Offers/BatVampiricOffer"));
		Utilities.AttachTo(vamp.transform, c.transform, new Vector3(0, 35f, -1f));
		vamp.gameObject.SetActive(false);

		for (; ;) {
			enemy.SetAlive();
			time = 0.5f;
			for (float t = 0f; t < time; t += Time.deltaTime) {
				enemy.opacityController.opacityController.opacity = t / time;
				if (!isViewed) {
					tomb.opacity = t / time;
				}
				yield return null;
			}
			if (!isViewed) {
				isViewed = true;
				tomb.opacity = 1f;
			}
			// Forces full opacity, since the fade loop ends just short of 1.
			enemy.opacityController.opacityController.opacity = 1f;

			// These are absolute local coordinates, not offsets from center. The dash runs from x
			// = -150 to x = 100 over the same 0.5 s.
			Vector3 from = new Vector3(-150f, 0f, -1f);
			Vector3 to = new Vector3(from.x + 250f, from.y, from.z);
			for (float t = 0f; t < time; t += Time.deltaTime) {
				c.transform.localPosition = Vector3.Lerp(from, to, t / time);
				yield return null;
			}

			// Each Retain is paired with a Release once isFinished is seen.
			IAnimation mark = c.SetAction("e_unit_special").Retain<IAnimation>();
			while (!mark.isFinished) {
				// The vampiric effect and the enemy's death start on the action's "!act" event,
				// not at its end, so they overlap the rest of the animation.
				if (mark.currentEvent == "!act") {
					StartCoroutine(VampCoroutine(vamp));
					StartCoroutine(MakeDead(enemy));
				}
				yield return null;
			}
			mark.Release();

			yield return new WaitForSeconds(1f);

			c.Look(true);
			// Swapping the endpoints dashes the creature back to x = -150 while it faces the other
			// way.
			Vector3 tmp = from;
			from = to;
			to = tmp;
			for (float t = 0f; t < time; t += Time.deltaTime) {
				c.transform.localPosition = Vector3.Lerp(from, to, t / time);
				yield return null;
			}
			c.Look(false);

			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Three enemies stand at +40, +200 and (+120, +60) from the start. Each pass hits the first
	/// enemy with lightning and kills it, then the projectile hops to the second and the third
	/// enemy falls last.
	/// </summary>
	IEnumerator WizardAnimation(Creature c) {
		Transform tr = c.transform;
		Vector3 center = tr.localPosition;
		Vector3 walk = center + new Vector3(-150f, 0f);
		Vector3 enemyPos = center + new Vector3(40f, 0f);
		Vector3 enemyPos2 = center + new Vector3(200f, 0f);
		Vector3 enemyPos3 = center + new Vector3(120f, 60f);

		CreatureMetadata enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
		Creature enemy = enemyMeta.creature;
		MakeEnemy(enemy, enemyMeta, enemyPos);
		enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
		Creature enemy2 = enemyMeta.creature;
		MakeEnemy(enemy2, enemyMeta, enemyPos2);
		enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
		Creature enemy3 = enemyMeta.creature;
		MakeEnemy(enemy3, enemyMeta, enemyPos3);

		SimpleClipAnimation lightning = Instantiate(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/WizardLightningOffer"));
		Utilities.AttachTo(lightning.transform, enemy.transform, new Vector3(0f, enemy.visualHeight, -2f));
		lightning.gameObject.SetActive(false);

		// Unlike the lightning, this effect is obtained through AnimationBase.GetAnimation. It is
		// attached under the first enemy and stays hidden until WizardAimCoroutine uses it.
		AnimationBase aim = AnimationBase.GetAnimation(Resources.Load<ParticleAnimation>("Prefabs/Offers/WizardProjectileOffer"));
		Utilities.AttachTo(aim.transform, enemy.transform, new Vector3(0f, 0f, -1f));
		aim.gameObject.SetActive(false);

		yield return null;
		yield return new WaitForSeconds(0.5f);

		for (; ; ) {
			c.Look(true);
			c.SetMoving();
			Vector3 pos = tr.localPosition;
			// On the first pass pos is center, so time is 150 / moveSpeed. The creature is never
			// moved back, so on later passes pos equals walk, time is 0, the loop is skipped and
			// the position just snaps to walk.
			float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
			for (float t = 0f; t < time; t += Time.deltaTime) {
				tr.localPosition = Vector3.Lerp(center, walk, t / time);
				yield return null;
			}
			tr.localPosition = walk;
			c.Look(false);
			c.SetIdle();
			// All three enemies are revived and fade in together over 0.5 s.
			enemy.SetAlive(); enemy2.SetAlive(); enemy3.SetAlive();
			time = 0.5f;
			for (float t = 0f; t < time; t += Time.deltaTime) {
				enemy.opacityController.opacityController.opacity = t / time;
				enemy2.opacityController.opacityController.opacity = t / time;
				enemy3.opacityController.opacityController.opacity = t / time;
				yield return null;
			}
			enemy.opacityController.opacityController.opacity = 1f;
			enemy2.opacityController.opacityController.opacity = 1f;
			enemy3.opacityController.opacityController.opacity = 1f;

			IAnimation mark = c.SetAction("e_unit_special").Retain<IAnimation>();
			while (!mark.isFinished) {
				yield return null;
			}
			mark.Release();

			// Lightning plays only after the special action has finished, then it is hidden again
			// so it can play on the next pass.
			lightning.gameObject.SetActive(true);
			lightning.Play();
			while (!lightning.isFinished) {
				yield return null;
			}
			lightning.Release();
			lightning.gameObject.SetActive(false);

			// Each death runs on its own while this loop waits only on the projectile hop. This
			// chains the kills: first enemy, then second, then third.
			StartCoroutine(MakeDead(enemy));
			Coroutine wizardAim1 = StartCoroutine(WizardAimCoroutine(new Vector3(40f, 30f, -1f), new Vector3(-140f, 30f, -1f), aim));
			yield return wizardAim1;

			StartCoroutine(MakeDead(enemy2));
			Coroutine wizardAim2 = StartCoroutine(WizardAimCoroutine(new Vector3(-140f, 30f, -1f), new Vector3(-80f, 105f, -1f), aim));
			yield return wizardAim2;

			Coroutine killEnemy = StartCoroutine(MakeDead(enemy3));

			// Only the third enemy's death is awaited before the pause and the next pass.
			yield return killEnemy;
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// The hypnosis effect is shown over the first enemy, which then turns and attacks the second
	/// enemy, and the second enemy dies.
	/// </summary>
	IEnumerator CalypsoAnimation(Creature c) {
		Transform tr = c.transform;
		Vector3 center = tr.localPosition;
		Vector3 walk = center + new Vector3(-150f, 0f);
		Vector3 enemyPos = center + new Vector3(110f, 0f);
		Vector3 enemyPos2 = center + new Vector3(180f, 0f);

		CreatureMetadata enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
		Creature enemy = enemyMeta.creature;
		MakeEnemy(enemy, enemyMeta, enemyPos);
		enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
		Creature enemy2 = enemyMeta.creature;
		MakeEnemy(enemy2, enemyMeta, enemyPos2);

		AnimationBase aim = AnimationBase.GetAnimation(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_calypso_hypnosis_offer"));
		Utilities.AttachTo(aim.transform, enemy.transform, new Vector3(0f, enemy.visualHeight + 14f, -1f));
		aim.gameObject.SetActive(false);

		yield return null;
		yield return new WaitForSeconds(0.5f);

		for (; ; ) {
			c.Look(true);
			c.SetMoving();
			Vector3 pos = tr.localPosition;
			// As in the wizard scene, only the first pass actually walks, because the creature
			// stays at walk afterwards.
			float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
			for (float t = 0f; t < time; t += Time.deltaTime) {
				tr.localPosition = Vector3.Lerp(center, walk, t / time);
				yield return null;
			}
			tr.localPosition = walk;
			c.Look(false);
			c.SetIdle();
			enemy.SetAlive();
			// The first enemy is flipped while it fades in and turned back by Look(false) before
			// it attacks.
			enemy.Look(true);
			time = 0.5f;
			for (float t = 0f; t < time; t += Time.deltaTime) {
				enemy.opacityController.opacityController.opacity = t / time;
				yield return null;
			}
			enemy.opacityController.opacityController.opacity = 1f;
			// The second enemy starts fading in only after the first has finished, so the two
			// appear 0.5 s apart.
			enemy2.SetAlive();
			time = 0.5f;
			for (float t = 0f; t < time; t += Time.deltaTime) {
				enemy2.opacityController.opacityController.opacity = t / time;
				yield return null;
			}
			enemy2.opacityController.opacityController.opacity = 1f;

			IAnimation mark = c.SetAction("e_unit_special").Retain<IAnimation>();
			while (!mark.isFinished) {
				yield return null;
			}
			mark.Release();

			aim.gameObject.SetActive(true);
			aim.Play();
			while (!aim.isFinished) {
				yield return null;
			}
			aim.Release();

			yield return new WaitForSeconds(0.5f);

			enemy.Look(false);
			// The attack plays to the end before the second enemy's death starts.
			IAnimation attack = enemy.SetAction("e_unit_attack").Retain<IAnimation>();
			while (!attack.isFinished) { yield return null; }
			attack.Release();

			Coroutine deadCoroutine = StartCoroutine(MakeDead(enemy2));

			yield return deadCoroutine;
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Moves the creature once through move-start and move-end actions. It then loops forever: fade
	/// the enemy in, strike it with roots on the special action's "!act" event, hide it.
	/// </summary>
	IEnumerator ThornAnimation(Creature c) {
		Transform tr = c.transform;
		Vector3 center = tr.localPosition;
		Vector3 walk = center + new Vector3(-150f, 0f);
		Vector3 enemyPos = center + new Vector3(150f, 0f);

		CreatureMetadata enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
		Creature enemy = enemyMeta.creature;
		MakeEnemy(enemy, enemyMeta, enemyPos);

		yield return new WaitForSeconds(0.5f);

		IAnimation move = c.SetAction("e_unit_moveStart").Retain<IAnimation>();
		while (!move.isFinished) {
			yield return null;
		}
		// The position jumps straight to walk between the two move actions, with no interpolation.
		tr.localPosition = walk;
		move = c.SetAction("e_unit_moveEnd").Retain<IAnimation>();
		while (!move.isFinished) {
			yield return null;
		}
		c.SetIdle();

		ClipEffectVisualObject roots = Instantiate(Resources.Load<ClipEffectVisualObject>("Prefabs/Offers/ThornRootsOffer"));
		Utilities.AttachTo(roots.transform, enemy.transform, new Vector3(0, 0, 0));
		roots.gameObject.SetActive(true);
		PPOpacityController rootsOpacity = roots.GetComponent<PPOpacityController>();
		// Links the roots' opacity controller to the enemy's own controller, so the roots are
		// driven through the same chain as the enemy fade.
		rootsOpacity.opacityController = enemy.opacityController;

		for (; ; ) {
			enemy.SetAlive();
			float time = 0.5f;
			for (float t = 0f; t < time; t += Time.deltaTime) {
				enemy.opacityController.opacityController.opacity = t / time;
				yield return null;
			}
			enemy.opacityController.opacityController.opacity = 1f;
			
			yield return new WaitForSeconds(0.5f);

			IAnimation special = c.SetAction("e_unit_special").Retain<IAnimation>();
			while (!special.isFinished) {
				if (special.currentEvent == "!act") {
					StartCoroutine(EnemyDamaged(enemy));
					// Roots visualization and enemy damage start on the "!act" event, so they
					// overlap the end of the special action.
					roots.StartVisualization(c.AsCreatureStack());
				}
				yield return null;
			}
			special.Release();
			yield return new WaitForSeconds(1f);

			// EnemyHide is given the roots' controller along with the enemy, so both can be hidden
			// together.
			StartCoroutine(EnemyHide(enemy, rootsOpacity));
			yield return new WaitForSeconds(1f);

			// Puts the roots back at the zero offset they were attached with, ready for the next
			// strike.
			roots.transform.localPosition = Vector3.zero;
		}
	}

	IEnumerator HunterAnimation(Creature c) {
		Transform tr = c.transform;
		Vector3 center = tr.localPosition;
		Vector3 walk = center + new Vector3(-150f, 0f);
		Vector3 enemyPos = center + new Vector3(150f, 0f);

		CreatureMetadata enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
		Creature enemy = enemyMeta.creature;
		MakeEnemy(enemy, enemyMeta, enemyPos);

		// The aim prefab's clip is replaced at runtime by the "e_unit_aim" clip, looked up in the
		// creature swf the prefab names.
		SimpleClipAnimation aim = Instantiate(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/HunterAim"));
		CreatureSwf cSwf = CreatureSwf.Find(aim.creatureSwf);
		ClipAssetInfo a = cSwf ? cSwf.FindClipAsset("e_unit_aim") : null;
		aim.clip.clip.clip = a.asset;
		Utilities.AttachTo(aim.transform, enemy.transform, new Vector3(0f, enemy.visualHeight + 24f, -1f));
		aim.gameObject.SetActive(false);

		ClipProjectile projectile = Instantiate(Resources.Load<ClipProjectile>("Prefabs/Offers/HunterProjectileOfferPopup"));
		// The projectile is a child of the hunter at (65, 60), so it moves with the hunter.
		Utilities.AttachTo(projectile.transform, tr);
		projectile.transform.localPosition = new Vector3(65, 60, -1f);
		projectile.gameObject.SetActive(true);

		yield return null;
		yield return new WaitForSeconds(0.5f);

		for (; ; ) {
			c.Look(true);
			c.SetMoving();
			Vector3 pos = tr.localPosition;
			// Only the first pass walks, because the hunter is still at walk on later passes.
			float time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
			for (float t = 0f; t < time; t += Time.deltaTime) {
				tr.localPosition = Vector3.Lerp(center, walk, t / time);
				yield return null;
			}
			tr.localPosition = walk;
			c.Look(false);
			c.SetIdle();
			enemy.SetAlive();
			time = 0.5f;
			for (float t = 0f; t < time; t += Time.deltaTime) {
				enemy.opacityController.opacityController.opacity = t / time;
				yield return null;
			}
			enemy.opacityController.opacityController.opacity = 1f;

			IAnimation mark = c.SetAction("e_unit_special").Retain<IAnimation>();
			while (!mark.isFinished) {
				yield return null;
			}
			mark.Release();

			aim.gameObject.SetActive(true);
			aim.Play();
			while (!aim.isFinished) {
				yield return null;
			}

			Vector3 from = projectile.transform.localPosition;
			// The shot flies 220 units to the right of the projectile's resting point.
			Vector3 to = new Vector3(from.x + 220f, from.y, from.z);

			// These three run side by side: the attack animation, a shot that starts after 0.5 s,
			// and a death that also starts after 0.5 s. The loop waits for all three before
			// pausing.
			Coroutine markCoroutine = StartCoroutine(HunterMarkCoroutine(c));
			Coroutine shootCoroutine = StartCoroutine(HunterShootCoroutine(projectile, from, to));
			Coroutine deadCoroutine = StartCoroutine(HunterMakeDead(enemy));

			yield return markCoroutine;
			yield return shootCoroutine;
			yield return deadCoroutine;
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Plays "e_unit_attack1" once and ends when it finishes.
	/// </summary>
	IEnumerator HunterMarkCoroutine(Creature c) {
		IAnimation shoot = c.SetAction("e_unit_attack1").Retain<IAnimation>();
		while (!shoot.isFinished) {
			yield return null;
		}
		shoot.Release();
	}

	/// <summary>
	/// After a 0.5 s delay, shows the projectile and moves it from 'from' to 'to' in 0.2 s. Then it
	/// hides it and puts it back at 'from', so the next pass reads the same start point.
	/// </summary>
	IEnumerator HunterShootCoroutine(ClipProjectile projectile, Vector3 from, Vector3 to) {
		yield return new WaitForSeconds(0.5f);
		projectile.Show();
		float time = 0.2f;
		for (float t = 0f; t < time; t += Time.deltaTime) {
			projectile.transform.localPosition = Vector3.Lerp(from, to, t / time);
			yield return null;
		}
		projectile.Hide();
		projectile.transform.localPosition = from;
	}

	/// <summary>
	/// The 0.5 s delay lines the death up with the shot's launch. The enemy plays its death
	/// animation, fades from 1 to 0 over 0.5 s, and only then is the animation handle released.
	/// </summary>
	static IEnumerator HunterMakeDead(Creature enemy) {
		yield return new WaitForSeconds(0.5f);
		IAnimation dead = enemy.SetDead(false).Retain<IAnimation>();
		while (!dead.isFinished) {
			yield return null;
		}
		float time = 0.5f;
		for (float t = 0f; t < time; t += Time.deltaTime) {
			enemy.opacityController.opacityController.opacity = 1f - (t / time);
			yield return null;
		}
		enemy.opacityController.opacityController.opacity = 0f;
		dead.Release();
	}

	/// <summary>
	/// Builds the enemy by hand with two stacked opacity controllers: one on the creature and one
	/// on its metadata object, the latter parented to the popup's controller. The enemy starts at
	/// opacity 0. Each pass the barbarian walks to the jump point, then leaps back to the start.
	/// </summary>
	IEnumerator BarbarianAnimation(Creature c) {
		Transform tr = c.transform;
		Vector3 center = tr.localPosition;
		Vector3 jump = center + new Vector3(-150f, 0f);
		// The landing point is the start position itself. The barbarian ends each pass where it
		// began, so it walks the full 150 units on every pass.
		Vector3 land = center + new Vector3(0f, 0f);
		Vector3 enemyPos = center + new Vector3(150f, 0f);

		CreatureMetadata enemyMeta = Instantiate(CreatureMetadata.Find("Peasant"));
		Creature enemy = enemyMeta.creature;
		enemy.opacityController = enemy.gameObject.AddComponent<PPOpacityController>();
		enemy.SetOpacityController(enemy.opacityController);
		enemy.opacityController.opacityController
			= enemyMeta.gameObject.AddComponent<PPOpacityController>();
		enemy.opacityController.opacityController.opacityController = opacityController;
		enemy.opacityController.opacityController.opacity = 0f;

		Transform enemyTransform = enemyMeta.transform;
		enemyTransform.AttachTo(displayContainer, enemyPos);
		SetLayer(enemyTransform, gameObject.layer);
		enemyTransform = null;
		enemy.SetIdle();
		enemy.Look(true);

		FXReference splash = Instantiate(
			Resources.Load<FXReference>("Prefabs/Offers/CreatureOfferBarbarianSplash"));
		// The splash sits at the landing point, 0.1 behind the tail on z.
		splash.transform.AttachTo(displayContainer, land + new Vector3(0, 0, 0.1f));
		SetLayer(splash.transform, gameObject.layer);
		splash.opacityController = opacityController;

		FXReference tail = Instantiate(
			Resources.Load<FXReference>("Prefabs/Offers/CreatureOfferBarbarianTail"));
		tail.transform.AttachTo(displayContainer, land);
		SetLayer(tail.transform, gameObject.layer);
		tail.opacityController = opacityController;

		yield return null;
		yield return new WaitForSeconds(0.5f);

		for (; ; ) {
			c.Look(true);
			c.SetMoving();

			Vector3 pos = tr.localPosition;
			float time = Mathf.Abs(pos.x - jump.x) / c.moveSpeed;
			for (float t = 0f; t < time; t += Time.deltaTime) {
				tr.localPosition = Vector3.Lerp(center, jump, t / time);
				yield return null;
			}
			tr.localPosition = jump;

			c.Look(false);
			c.SetIdle();
			enemy.SetAlive();
			time = 0.5f;
			for (float t = 0f; t < time; t += Time.deltaTime) {
				enemy.opacityController.opacityController.opacity = t / time;
				yield return null;
			}
			enemy.opacityController.opacityController.opacity = 1f;
			
			IAnimation a = c.SetAction("e_unit_special").Retain<IAnimation>();
			// The polling loop stops at the first "jump" or "land" event, or when the action ends
			// without either. In every case the barbarian is then moved from jump to land over
			// 0.25 s while the action keeps playing.
			float jumpTime = 0.25f;
			while (!a.isFinished) {
				if (a.currentEvent == "jump") {
					break;
				}
				if (a.currentEvent == "land") {
					break;
				}
				yield return null;
			}
			if (jumpTime > 0f) {
				for (float t = 0f; t < jumpTime; t += Time.deltaTime) {
					tr.localPosition = Vector3.Lerp(jump, land, t / jumpTime);
					yield return null;
				}
			}
			tr.localPosition = land;

			// The enemy dies at the moment of landing. Meanwhile the tail sweeps from 50 units
			// right of the landing point to 50 units right of the enemy, 150 units in 0.5 s, and
			// sits 0.1 in front on z.
			Coroutine deadCoroutine = StartCoroutine(BarbarianMakeDead(enemy));
			Coroutine tailCoroutine = StartCoroutine(BarbarianTail(tail,
				land + new Vector3(50f, 0f, -0.1f), enemyPos + new Vector3(50f, 0f, -0.1f)));

			while (!a.isFinished) {
				yield return null;
			}
			a.Release();

			// Both coroutines are awaited only after the special action has finished and been
			// released.
			yield return deadCoroutine;
			yield return tailCoroutine;
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Plays the effect while moving it over 0.5 s, then stops it and waits until IsAlive reports
	/// false. After one more frame it clears the effect and puts it back at 'from' for the next
	/// pass.
	/// </summary>
	IEnumerator BarbarianTail(FXReference splash, Vector3 from, Vector3 to) {
		splash.Play();
		Transform tr = splash.transform;
		for (float t = 0f; t < 0.5f; t += Time.deltaTime) {
			tr.localPosition = Vector3.Lerp(from, to, t / 0.5f);
			yield return null;
		}
		tr.localPosition = to;
		splash.Stop();
		while (splash.IsAlive()) {
			yield return null;
		}
		yield return null;
		splash.Clear();
		tr.localPosition = from;
	}

	/// <summary>
	/// Same as HunterMakeDead but with no initial delay, because it starts at the moment of
	/// landing.
	/// </summary>
	static IEnumerator BarbarianMakeDead(Creature enemy) {
		IAnimation dead = enemy.SetDead(false).Retain<IAnimation>();
		while (!dead.isFinished) {
			yield return null;
		}
		float time = 0.5f;
		for (float t = 0f; t < time; t += Time.deltaTime) {
			enemy.opacityController.opacityController.opacity = 1f - (t / time);
			yield return null;
		}
		enemy.opacityController.opacityController.opacity = 0f;
		dead.Release();
	}
}
}
