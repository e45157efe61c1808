/*
 * Drives looping preview animations that show off a creature's ability inside an offer popup. Each
 * coroutine takes the showcased Creature, spawns one or two Peasant enemies through MakeEnemy, and
 * loads its effect prefabs from Resources before its first yield. It then waits one frame plus 0.5
 * s, walks the creature 150 units left, and repeats a cycle forever: the enemy fades in, the
 * creature plays a named clip, and reactions are keyed on the clip's currentEvent. Those reactions
 * start helper coroutines such as CannoneerStunnedShot, MakeDead, MakeSlow, EnemyDamaged or
 * SnowballAnimate. All state lives in locals shared only between a coroutine and the helpers it
 * starts, apart from the Yeti effects, which are also stored in fields.
 */
using Facebook.Unity;
using RalteNex;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace BravelandOnline
{
    public abstract partial class CreatureOfferAnimationPopup : IapSupportPopup
    {
        /// <summary>
        /// Endless cannon demo. The enemy and every effect are built once, before the first yield.
        /// Each pass then fades the enemy in, fires, lights the stun stars, plays the landing
        /// effect, and hides the stars again.
        /// </summary>
        private IEnumerator CannoneerAnimation(Creature c)
        {
            Transform tr = c.transform;
            // All positions are offsets from where the creature starts. With center at x = 0, the
            // creature walks to x = -150 and the enemy stands at x = 150.
            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0, 0);
            Vector3 enemyPos = center + new Vector3(150, 0, 0);

            // The looked-up Peasant metadata is cloned with Instantiate, so changes made to the
            // enemy do not touch the shared entry. The enemy creature is then read from the clone.
            CreatureMetadata enemyMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;
            MakeEnemy(enemy, enemyMeta, enemyPos);

            // The bullet is parented to the cannoneer and activated once. It is reused on every
            // shot by being handed to CannoneerStunnedShot.
            ClipProjectile projectile = Instantiate<ClipProjectile>(Resources.Load<ClipProjectile>("Prefabs/Offers/CannoneerBulletProjectileOffer"));
            projectile.transform.AttachTo(tr);
            projectile.gameObject.SetActive(true);

            // This holder sits at the enemy's visualHeight, so the stun stars attached to it
            // appear above the enemy's head and move with the enemy.
            GameObject additional = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Offers/AdditionalPrefab"));
            additional.transform.AttachTo(enemy.transform, new Vector3(0, enemy.visualHeight, 0));
            additional.gameObject.SetActive(true);

            MoveElliptic[] stunStars = new MoveElliptic[]
            {
                Instantiate<MoveElliptic>(Resources.Load<MoveElliptic>("Prefabs/Offers/StunStarOffer")), 
                Instantiate<MoveElliptic>(Resources.Load<MoveElliptic>("Prefabs/Offers/StunStarOffer2")),
                Instantiate<MoveElliptic>(Resources.Load<MoveElliptic>("Prefabs/Offers/StunStarOffer3")),
                Instantiate<MoveElliptic>(Resources.Load<MoveElliptic>("Prefabs/Offers/StunStarOffer4")),
            };

            PPSprite[] stunStarsOpacity = new PPSprite[4];

            // Each star is parented to the holder and its PPSprite is cached. Its opacity starts
            // at 0, so the stars run but stay invisible until a shot lands.
            for (int i = 0; i < stunStars.Length; i++)
            {
                stunStars[i].transform.AttachTo(additional.transform);
                stunStars[i].gameObject.SetActive(true);
                stunStarsOpacity[i] = stunStars[i].GetComponent<PPSprite>();
                stunStarsOpacity[i].opacity = 0;
                stunStars[i].onPopup = true;
            }

            // The landing effect sits 10 units up on the enemy with z = -1. It stays inactive
            // until each pass reactivates it after the shot.
            AnimationBase aim = AnimationBase.GetAnimation(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_cannoneer_ball_land_offer"));
            aim.transform.AttachTo(enemy.transform, new Vector3(0, 10, -1));
            aim.gameObject.SetActive(false);

            // Waiting one frame and then 0.5 s lets the newly spawned objects initialise before
            // any clip or movement begins.
            yield return null;
            yield return new WaitForSeconds(0.5f);

            // Never exits on its own. The demo keeps looping until the coroutine is stopped or its
            // MonoBehaviour is disabled or destroyed.
            while (true)
            {
                c.Look(true);
                c.SetMoving();

                Vector3 pos = tr.localPosition;
                // Duration is distance over moveSpeed. On the first pass pos equals center, so a
                // moveSpeed of 100 gives 150 / 100 = 1.5 s. On later passes the creature is
                // already at walk, so time is 0 and the loop body is skipped.
                var time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    tr.localPosition = Vector3.Lerp(center, walk, t / time);

                    yield return null;
                }
                // The frame loop can stop with t just under time, so the position is snapped
                // exactly onto walk.
                tr.localPosition = walk;
                c.Look(false);
                c.SetIdle();
                enemy.SetAlive();

                time = 0.5f;
                // Linear fade-in of 0.5 s. At t = 0.25 the opacity is 0.5, and the value is forced
                // to 1 after the loop for the same reason as the snap above.
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;

                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1.0f;

                // The clip is retained while it is polled frame by frame and released only after
                // isFinished, matching every Retain in these coroutines.
                IAnimation shoot = c.SetAction("e_unit_attack_3").Retain();
                while (!shoot.isFinished)
                {
                    // The shot coroutine is started on every frame in which the attack clip
                    // reports the act event. It runs alongside this loop, which keeps polling the
                    // clip.
                    if (shoot.currentEvent == "act")
                    {
                        StartCoroutine(CannoneerStunnedShot(projectile, c, enemy));
                    }

                    yield return null;
                }
                shoot.Release();
                yield return new WaitForSeconds(0.3f);

                // After the 0.3 s pause the stars become visible, showing the stun while the
                // landing effect plays.
                for (int i = 0; i < stunStars.Length; i++)
                {
                    stunStarsOpacity[i].opacity = 1;
                }
                 
                aim.gameObject.SetActive(true);
                aim.Play();
                while (!aim.isFinished)
                {
                    yield return null;
                }
                // The effect is released once it finishes, yet the same instance is reactivated
                // and played again on the next pass.
                aim.Release();
                yield return new WaitForSeconds(1f);

                // Stars are hidden 1 s after the landing effect ends, and a 0.5 s pause precedes
                // the next cycle.
                for (int i = 0; i < stunStars.Length; i++)
                {
                    stunStarsOpacity[i].opacity = 0;
                }
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Endless crossbow demo. The enemy, a bolt parented to the creature and three tail effects
        /// are set up once. Each pass fades the enemy in, plays the special clip, then the
        /// three-shot attack.
        /// </summary>
        private IEnumerator ArbalesterAnimation(Creature c)
        {
            Transform tr = c.transform;
            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0, 0);
            Vector3 enemyPos = center + new Vector3(150, 0, 0);

            CreatureMetadata enemyMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;
            MakeEnemy(enemy, enemyMeta, enemyPos);

            SimpleClipAnimation projectile = Instantiate<SimpleClipAnimation>(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/ArbalesterProjectileSpecial"));
            projectile.transform.AttachTo(tr);
            // The bolt starts at local (65, 47, -1) on the creature. Each shot reads its current
            // position as the flight start.
            projectile.transform.localPosition = new Vector3(65, 47, -1);
            projectile.gameObject.SetActive(true);

            AnimationBase aim = AnimationBase.GetAnimation(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_arbalester_special_tail_offer"));
            aim.transform.AttachTo(tr.transform, new Vector3(0, 0, -1));
            aim.gameObject.SetActive(false);

            // Three separate tail instances from the same prefab let up to three shots show their
            // own tail at once, one per fire event.
            AnimationBase aim2 = AnimationBase.GetAnimation(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_arbalester_special_tail_offer"));
            aim2.transform.AttachTo(tr.transform, new Vector3(0, 0, -1));
            aim2.gameObject.SetActive(false);

            AnimationBase aim3 = AnimationBase.GetAnimation(Resources.Load<ParticleAnimation>("Prefabs/Offers/eff_arbalester_special_tail_offer"));
            aim3.transform.AttachTo(tr.transform, new Vector3(0, 0, -1));
            aim3.gameObject.SetActive(false);

            yield return null;
            yield return new WaitForSeconds(0.5f);

            while (true)
            {
                c.Look(true);
                c.SetMoving();

                Vector3 pos = tr.localPosition;
                var time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    tr.localPosition = Vector3.Lerp(center, walk, t / time);

                    yield return null;
                }
                tr.localPosition = walk;
                c.Look(false);
                c.SetIdle();
                enemy.SetAlive();

                time = 0.5f;
                // Opacity is reset to 0 before the fade, so the enemy reappears from fully
                // transparent on each pass.
                enemy.opacityController.opacityController.opacity = 0f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;

                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1.0f;

                // The special clip plays to completion before the attack starts, and its events
                // are not inspected.
                IAnimation special = c.SetAction("e_unit_special").Retain();
                while (!special.isFinished)
                {
                    yield return null;
                }
                special.Release();

                IAnimation shoot = c.SetAction("e_unit_attack_3").Retain();
                while (!shoot.isFinished)
                {
                    // The attack clip carries three fire events. Each frame showing one of them
                    // launches a bolt flight and a matching tail flight.
                    if (shoot.currentEvent == "!fire1" || shoot.currentEvent == "!fire2" || shoot.currentEvent == "!fire3")
                    {
                        string animSpeed = shoot.currentEvent;
                        Vector3 from1 = projectile.transform.localPosition;
                        // Flight target is 220 units to the right of the bolt's start. From x = 65
                        // that is x = 285, at the same height and depth.
                        Vector3 to1 = new Vector3(from1.x + 220, from1.y, from1.z);
                        StartCoroutine(ArbalesterShootCoroutine(projectile, from1, to1, enemy, shoot.currentEvent));

                        // The tail path runs from (40, 47, -1) to (285, 47, -1). The event picks
                        // the instance: !fire1 uses aim, !fire2 uses aim2, and any other matching
                        // event uses aim3.
                        StartCoroutine(ArbalesterAimCoroutine(new Vector3(40, 47, -1), new Vector3(285, 47, -1), animSpeed == "!fire1" ? aim : animSpeed == "!fire2" ? aim2 : aim3));
                    }

                    yield return null;
                }
                shoot.Release();

                // A 1.5 s pause after the volley before the cycle restarts.
                yield return new WaitForSeconds(1.5f);
            }
        }

        /// <summary>
        /// Endless slow-effect demo. Unlike the ranged demos, the walk to x - 150 happens once
        /// before the loop. Each pass then fades the enemy in, plays the special, steps 220 units
        /// forward, attacks to apply MakeSlow, and steps back.
        /// </summary>
        private IEnumerator OgreAnimation(Creature c)
        {
            Transform tr = c.transform;
            Vector3 center = tr.localPosition;
            // This walk target and the enemy position use different depths (z -1 versus 0), which
            // sets their draw order.
            Vector3 walk = center + new Vector3(-150, 0, -1);
            Vector3 enemyPos = center + new Vector3(150, 0, 0);

            CreatureMetadata enemyMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;
            MakeEnemy(enemy, enemyMeta, enemyPos);
            yield return null;
            yield return new WaitForSeconds(0.5f);

            // Both the boot icon and the arrow are placed at the enemy's visualHeight, 30 units
            // apart in x, and start at opacity 0. MakeSlow receives both so it can show them.
            PPSprite boot = Instantiate<PPSprite>(Resources.Load<PPSprite>("Prefabs/Offers/IconOffer"));
            boot.transform.AttachTo(enemy.transform, new Vector3(5, enemy.visualHeight, -1f));
            boot.opacity = 0;
            boot.gameObject.SetActive(true);

            PPSprite arrow = Instantiate<PPSprite>(Resources.Load<PPSprite>("Prefabs/Offers/ArrowOffer"));
            arrow.transform.AttachTo(enemy.transform, new Vector3(-25, enemy.visualHeight, -1f));
            arrow.opacity = 0;
            arrow.gameObject.SetActive(true);

            c.Look(true);
            c.SetMoving();

            Vector3 pos = tr.localPosition;
            var time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                tr.localPosition = Vector3.Lerp(center, walk, t / time);

                yield return null;
            }
            tr.localPosition = walk;
            c.Look(false);
            c.SetIdle();

            while (true)
            {
                enemy.SetAlive();
                time = 0.5f;
                enemy.opacityController.opacityController.opacity = 0f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;

                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1.0f;

                IAnimation ability = c.SetAction("e_unit_special").Retain();
                while (!ability.isFinished)
                {
                    yield return null;
                }
                ability.Release();

                // The step is written as absolute local positions, not offsets from center. From x
                // = -150 it goes to x = 70.
                Vector3 from = new Vector3(-150, 0, -1);
                Vector3 to = new Vector3(from.x + 220, from.y, from.z);

                // With moveSpeed 110 the step takes 220 / 110 = 2 s. The same time is reused for
                // the way back, since the distance is equal.
                time = Mathf.Abs(from.x - to.x) / c.moveSpeed;
                c.SetMoving();
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    c.transform.localPosition = Vector3.Lerp(from, to, t / time);
                    yield return null;
                }
                c.transform.localPosition = to;
                c.SetIdle();

                IAnimation attack = c.SetAction("e_unit_attack_2").Retain();
                while (!attack.isFinished)
                {
                    // On the !act event, the slow coroutine runs to completion before the attack
                    // clip is polled again.
                    if (attack.currentEvent == "!act")
                    {
                        Coroutine damage = StartCoroutine(MakeSlow(enemy, boot, arrow, true));
                        yield return damage;
                    }

                    yield return null;
                }
                attack.Release();

                c.Look(true);
                // Swapping the endpoints reuses the same Lerp loop for the walk back. Look(true)
                // flips the facing for the return, and Look(false) restores it at the end.
                var tmp = from;
                from = to;
                to = tmp;
                c.SetMoving();
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    c.transform.localPosition = Vector3.Lerp(from, to, t / time);
                    yield return null;
                }
                c.transform.localPosition = to;
                c.Look(false);
                c.SetIdle();

                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Endless life-drain demo in which the enemy does the walking. The enemy strides up and
        /// hits the creature, the creature answers with its special and the vamp effect, then the
        /// enemy is hidden and reset for the next pass.
        /// </summary>
        private IEnumerator EntAnimation(Creature c)
        {
            Transform tr = c.transform;
            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0, 0);
            Vector3 enemyPos = center + new Vector3(150, 0, -1);

            CreatureMetadata enemyMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;
            MakeEnemy(enemy, enemyMeta, enemyPos);
            yield return null;
            yield return new WaitForSeconds(0.5f);

            c.Look(true);
            c.SetMoving();

            Vector3 pos = tr.localPosition;
            var time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                tr.localPosition = Vector3.Lerp(center, walk, t / time);

                yield return null;
            }
            tr.localPosition = walk;
            c.Look(false);
            c.SetIdle();

            // The vampiric particle effect sits 35 units above the creature at z = -1. It stays
            // inactive until VampCoroutine runs it.
            AnimationBase vamp = Instantiate<ParticleAnimation>(Resources.Load<ParticleAnimation>("Prefabs/Offers/BatVampiricOffer"));
            vamp.transform.AttachTo(c.transform, new Vector3(0, 35, -1));
            vamp.gameObject.SetActive(false);

            while (true)
            {
                // The enemy is moved back to its start on every pass, because the previous pass
                // left it at x = -65.
                enemy.transform.localPosition = enemyPos;
                enemy.SetAlive();
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;

                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1.0f;

                enemy.SetMoving();
                // The enemy walks from x = 150 to x = -65, which is 215 units, so a moveSpeed of
                // 100 gives 2.15 s. The end point has z = 0, so depth is interpolated too, and the
                // position is not snapped to the end afterwards.
                Vector3 from = new Vector3(150, 0, -1);
                Vector3 to = new Vector3(-65, 0);

                time = Mathf.Abs(from.x - to.x) / enemy.moveSpeed;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.transform.localPosition = Vector3.Lerp(from, to, t / time);
                    yield return null;
                }
                enemy.SetIdle();

                IAnimation attack = enemy.SetAction("e_unit_attack").Retain();
                while (!attack.isFinished)
                {
                    // Each frame on which the enemy's attack reports act starts EnemyDamaged on
                    // the creature, without waiting for it.
                    if (attack.currentEvent == "act")
                    {
                        StartCoroutine(EnemyDamaged(c));
                    }

                    yield return null;
                }
                attack.Release();

                IAnimation ability = c.SetAction("e_unit_special").Retain();
                // The vamp effect starts together with the special clip, and the loop waits only
                // for the clip to finish.
                StartCoroutine(VampCoroutine(vamp));
                while (!ability.isFinished)
                {
                    yield return null;
                }
                ability.Release();

                // The loop waits for the enemy to be hidden, then pauses 0.2 s before the enemy is
                // reset and faded in again.
                Coroutine enemyHide = StartCoroutine(EnemyHide(enemy, null));
                yield return enemyHide;
                yield return new WaitForSeconds(0.2f);
            }
        }

        /// <summary>
        /// Drops a snowball onto one enemy, then kills it. The snowball, projectile and trail start
        /// high above the enemy at staggered depths, fall together, and on landing MakeDead runs
        /// and is awaited. If wait is set, the drop starts 0.4 s late.
        /// </summary>
        private IEnumerator SnowballAnimate(Creature c, AnimationBase snowball, AnimationBase projectile, TrailRenderer trail, bool wait = false)
        {
            if (wait) yield return new WaitForSeconds(0.4f);

            // Starting heights relative to visualHeight: projectile +190 at z -2, trail +160 at z
            // -3, and snowball +200 at z -1.
            projectile.transform.localPosition = new Vector3(0, c.visualHeight + 190, -2);
            trail.transform.localPosition = new Vector3(0, c.visualHeight + 160, -3);
            trail.gameObject.SetActive(true);
            snowball.transform.localPosition = new Vector3(0, c.visualHeight + 200, -1);
            snowball.gameObject.SetActive(true);
            snowball.Play();
            projectile.gameObject.SetActive(true);
            projectile.Play();

            while (!snowball.isFinished)
            {
                // All three objects descend a fixed 6.4 units per frame, not scaled by deltaTime.
                // The trail's depth moves to -2.5 on the first step.
                snowball.transform.localPosition = new Vector3(snowball.transform.localPosition.x, snowball.transform.localPosition.y - 6.4f, -1);
                projectile.transform.localPosition = new Vector3(projectile.transform.localPosition.x, projectile.transform.localPosition.y - 6.4f, -2);
                trail.transform.localPosition = new Vector3(trail.transform.localPosition.x, trail.transform.localPosition.y - 6.4f, -2.5f);

                // Falling ends when the snowball drops below visualHeight + 25. From +200 that
                // takes 175 units, so 200 - 6.4n < 25 gives n = 28 frames, unless the snowball's
                // animation finishes first.
                if (snowball.transform.localPosition.y < c.visualHeight + 25f)
                {
                    break;
                }
                yield return null;
            }
            snowball.Release();
            snowball.gameObject.SetActive(false);
            projectile.Release();
            projectile.gameObject.SetActive(false);

            // The method ends only after MakeDead completes, so a caller that yields on this
            // coroutine also waits through the death.
            Coroutine makeDead = StartCoroutine(MakeDead(c));
            yield return makeDead;
        }

        /// <summary>
        /// Endless demo with two targets. Enemies stand at center + 100 and center + 190, each with
        /// its own snowball, projectile and trail. After the creature's attack clip, both snowball
        /// drops run, the second 0.4 s later.
        /// </summary>
        private IEnumerator YetiAnimation(Creature c)
        {
            Transform tr = c.transform;
            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0, 0);
            Vector3 enemyPos = center + new Vector3(100, 0, 0);
            CreatureMetadata enemyMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;
            MakeEnemy(enemy, enemyMeta, enemyPos);

            AnimationBase snowball = Instantiate<ParticleAnimation>(Resources.Load<ParticleAnimation>("Prefabs/Offers/SnowballOffer"));
            snowball.transform.AttachTo(enemy.transform, Vector3.zero);
            snowball.gameObject.SetActive(false);
            // The first snowball effect is also stored in _yetiTail, and its trail in _yetiTrail
            // below. The second enemy's effects go to _yetiTail2 and _yetiTrail2.
            _yetiTail = snowball;

            SimpleClipAnimation projectile = Instantiate<SimpleClipAnimation>(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/YetiProjectileOfferPopup"));
            projectile.transform.AttachTo(enemy.transform, Vector3.zero);
            projectile.gameObject.SetActive(true);

            TrailRenderer trail = Instantiate<TrailRenderer>(Resources.Load<TrailRenderer>("Prefabs/Offers/trail"));
            trail.transform.AttachTo(enemy.transform, Vector3.zero);
            trail.gameObject.SetActive(false);
            _yetiTrail = trail;


            // The second Peasant is set up exactly like the first, apart from its position 90
            // units further right.
            CreatureMetadata enemyMeta2 = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            Creature enemy2 = enemyMeta2.creature;
            Vector3 enemyPos2 = center + new Vector3(190, 0, 0);
            MakeEnemy(enemy2, enemyMeta2, enemyPos2);

            AnimationBase snowball2 = Instantiate<ParticleAnimation>(Resources.Load<ParticleAnimation>("Prefabs/Offers/SnowballOffer"));
            snowball2.transform.AttachTo(enemy2.transform, Vector3.zero);
            snowball2.gameObject.SetActive(false);
            _yetiTail2 = snowball2;

            SimpleClipAnimation projectile2 = Instantiate<SimpleClipAnimation>(Resources.Load<SimpleClipAnimation>("Prefabs/Offers/YetiProjectileOfferPopup"));
            projectile2.transform.AttachTo(enemy2.transform, Vector3.zero);
            projectile2.gameObject.SetActive(false);
            projectile2.gameObject.SetActive(true);

            TrailRenderer trail2 = Instantiate<TrailRenderer>(Resources.Load<TrailRenderer>("Prefabs/Offers/trail"));
            trail2.transform.AttachTo(enemy2.transform, Vector3.zero);
            trail2.gameObject.SetActive(false);
            _yetiTrail2 = trail2;
            yield return null;
            yield return new WaitForSeconds(0.5f);

            c.Look(true);
            c.SetMoving();

            Vector3 pos = tr.localPosition;
            var time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                tr.localPosition = Vector3.Lerp(center, walk, t / time);

                yield return null;
            }
            tr.localPosition = walk;
            c.Look(false);
            c.SetIdle();

            while (true)
            {
                // Both enemies are revived and faded in together, from opacity 0 to 1 over 0.5 s.
                enemy.SetAlive();
                enemy2.SetAlive();
                time = 0.5f;
                enemy.opacityController.opacityController.opacity = 0f;
                enemy2.opacityController.opacityController.opacity = 0f;

                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    enemy2.opacityController.opacityController.opacity = t / time;

                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1.0f;
                enemy2.opacityController.opacityController.opacity = 1.0f;

                IAnimation ability = c.SetAction("e_unit_attack_2").Retain();
                while (!ability.isFinished)
                {
                    yield return null;
                }
                ability.Release();

                // Both drops start in the same frame, and the delay flag staggers the second. Both
                // are awaited before the 0.5 s pause, so a new cycle never overlaps an unfinished
                // drop.
                Coroutine snowballCoroutine1 = StartCoroutine(SnowballAnimate(enemy, snowball, projectile, trail));
                Coroutine snowballCoroutine2 = StartCoroutine(SnowballAnimate(enemy2, snowball2, projectile2, trail2, true));
                yield return snowballCoroutine2;
                yield return snowballCoroutine1;

                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Endless teleport-strike demo. After the one-time walk, each pass fades the enemy in and
        /// teleports to a fixed spot on the special clip's act event. The creature then strikes,
        /// waiting for MakeDead, and teleports back to x = -150 facing forward again.
        /// </summary>
        private IEnumerator MonkAnimation(Creature c)
        {
            Transform tr = c.transform;
            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0, 0);
            Vector3 enemyPos = center + new Vector3(150, 0, 0);

            CreatureMetadata enemyMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;
            MakeEnemy(enemy, enemyMeta, enemyPos);
            yield return null;
            yield return new WaitForSeconds(0.5f);

            c.Look(true);
            c.SetMoving();

            Vector3 pos = tr.localPosition;
            var time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                tr.localPosition = Vector3.Lerp(center, walk, t / time);

                yield return null;
            }
            tr.localPosition = walk;
            c.Look(false);
            c.SetIdle();

            while (true)
            {
                enemy.SetAlive();
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;

                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1.0f;

                IAnimation teleport = c.SetAction("e_unit_special").Retain();
                while (!teleport.isFinished)
                {
                    if (teleport.currentEvent == "act")
                    {
                        // The jump happens at the clip's act frame, not at its end, so the
                        // position changes mid-animation. The target is absolute local (75, 0,
                        // -1), not relative to center.
                        tr.localPosition = new Vector3(75, 0, -1);
                    }

                    yield return null;
                }
                teleport.Release();

                IAnimation attack = c.SetAction("e_unit_attack_2").Retain();
                while (!attack.isFinished)
                {
                    if (attack.currentEvent == "act")
                    {
                        // The attack clip is not polled again until the enemy's death sequence has
                        // fully played.
                        Coroutine deadCoroutine = StartCoroutine(MakeDead(enemy));
                        yield return deadCoroutine;
                    }

                    yield return null;
                }
                attack.Release();
                // Facing is flipped before the return teleport and restored at its act event,
                // together with the move back to (-150, 0, -1).
                c.Look(true);
                teleport = c.SetAction("e_unit_special").Retain();
                while (!teleport.isFinished)
                {
                    if (teleport.currentEvent == "act")
                    {
                        c.Look(false);
                        tr.localPosition = new Vector3(-150, 0, -1);
                    }

                    yield return null;
                }
                teleport.Release();

                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Same teleport-strike loop as the monk demo, but it drives the clips unit_special and
        /// unit_attack, without the e_ prefix. The enemy stands 100 units right of center instead
        /// of 150.
        /// </summary>
        private IEnumerator GhostDreadfulAnimation(Creature c)
        {
            Transform tr = c.transform;
            Vector3 center = tr.localPosition;
            Vector3 walk = center + new Vector3(-150, 0, 0);
            Vector3 enemyPos = center + new Vector3(100, 0, 0);

            CreatureMetadata enemyMeta = Instantiate<CreatureMetadata>(CreatureMetadata.Find("Peasant"));
            Creature enemy = enemyMeta.creature;
            MakeEnemy(enemy, enemyMeta, enemyPos);
            yield return null;
            yield return new WaitForSeconds(0.5f);

            c.Look(true);
            c.SetMoving();
            Vector3 pos = tr.localPosition;
            var time = Mathf.Abs(pos.x - walk.x) / c.moveSpeed;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                tr.localPosition = Vector3.Lerp(center, walk, t / time);
                yield return null;
            }
            tr.localPosition = walk;
            c.Look(false);
            c.SetIdle();

            while (true)
            {
                enemy.SetAlive();
                time = 0.5f;
                for (float t = 0; t < time; t += Time.deltaTime)
                {
                    enemy.opacityController.opacityController.opacity = t / time;
                    yield return null;
                }
                enemy.opacityController.opacityController.opacity = 1.0f;

                IAnimation teleport = c.SetAction("unit_special").Retain();
                while (!teleport.isFinished)
                {
                    if (teleport.currentEvent == "act")
                    {
                        // At the act event the creature appears at local (170, 0) and turns around
                        // with Look(true). The two-component vector gives it z = 0 there.
                        tr.localPosition = new Vector3(170, 0);
                        c.Look(true);
                    }

                    yield return null;
                }
                teleport.Release();

                IAnimation attack = c.SetAction("unit_attack").Retain();
                while (!attack.isFinished)
                {
                    if (attack.currentEvent == "act")
                    {
                        Coroutine deadCoroutine = StartCoroutine(MakeDead(enemy));
                        yield return deadCoroutine;
                    }

                    yield return null;
                }
                attack.Release();

                // The return teleport resets the facing with Look(false) and puts the creature at
                // (-150, 0), where the next pass begins.
                teleport = c.SetAction("unit_special").Retain();
                while (!teleport.isFinished)
                {
                    if (teleport.currentEvent == "act")
                    {
                        c.Look(false);
                        tr.localPosition = new Vector3(-150, 0);
                    }

                    yield return null;
                }
                teleport.Release();

                yield return new WaitForSeconds(0.5f);
            }
        }
    }
}
