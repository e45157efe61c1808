/*
 * Base for describing one battle: which scene to load, which creatures fill player, enemy and ally
 * slots, and how rewards and analytics logs are built. StartBattle parks the configuration in a
 * static slot, disposing any different one left there, and loads the scene; the battle scene then
 * takes it once through GrabConfiguration, which empties the slot. Reward and log helpers read
 * both armies' start and current counts and write to the static BattleResult.
 */
using System;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BravelandOnline
{
	public abstract class BattleConfiguration : IDisposable
	{
		/// <summary>
		/// Holds at most one configuration between StartBattle and GrabConfiguration.
		/// </summary>
		private static BattleConfiguration s_pending;

		public abstract string category { get; }

		public string scene { get; protected set; }

		public virtual bool disableTasks
		{
			get { return false; }
		}

		public virtual bool isAiBattleAllowed
		{
			get { return true; }
		}

		public static void StartBattle(BattleConfiguration configuration)
		{
			// An unclaimed previous configuration is disposed; passing the same instance again
			// keeps it alive.
			if (s_pending != null && s_pending != configuration)
				s_pending.Dispose();

			s_pending = configuration;
			BattleScene.previousScene = SceneManager.GetActiveScene().name;
			// Node and event names are cleared for the new battle.
			BattleScene.nodeName = BattleScene.eventName = null;
			Loader.LoadLevel(configuration.scene);
		}

		public static BattleConfiguration GrabConfiguration(BattleScene scene)
		{
			// A second call returns null until StartBattle runs again.
			var configuration = s_pending;
			s_pending = null;
			return configuration;
		}

		public virtual bool GetPlayerSlot(int index, out BattleSlotConfiguration slot)
		{
			int morale = 0;
			// Indexes past the preset slots have no unit; morale from the picked unit feeds
			// GetAmount.
			var unit = index < Player.PresetSlots ? Player.current.GetPickedUnit(index, out morale) : null;
			var creature = unit != null ? CreatureMetadata.Find(unit.name) : null;
			if (!creature)
			{
				slot = default(BattleSlotConfiguration);
				return false;
			}

			slot = new BattleSlotConfiguration { creature = creature, count = unit.GetAmount(morale) };
			// The slot is filled even when its count is zero, but it is then reported as empty.
			return slot.count > 0;
		}

		public abstract bool GetEnemySlot(int index, out BattleSlotConfiguration slot);

		public virtual bool GetAllySlot(int index, out BattleSlotConfiguration slot)
		{
			slot = default(BattleSlotConfiguration);
			return false;
		}

		public virtual BattlePlayerBase CreateBattlePlayer(PlayerLocation location, GameObject host)
		{
			return null;
		}

		public virtual void AwakeBattleScene(BattleScene scene)
		{
			var tutorial = UnityEngine.Object.FindObjectOfType<SpellTutorial>();
			if (tutorial)
				tutorial.spell = Spell.Find(AdventureMapScript.FactionSpell(Player.current.faction));
		}

		public virtual void RefreshArmy()
		{
		}

		public virtual void ConfigureBattleResult(BattleScene scene)
		{
			// The default result uses neutral factors of 1 for both gold and XP.
			ConfigureBattleResultBase(scene, 1f, 1f);
		}

		public virtual string FillAutoBattleLog(JObject log)
		{
			log["category"] = category;
			log["army"] = GetPlayerArmyLog();
			// Returns the action name "battle.<category>.auto" alongside the filled log.
			return "battle." + category + ".auto";
		}

		public virtual void BattleStart(BattleScene scene)
		{
			Player.current.LogAction("battle." + category + ".start", new JObject
			{
				{ "army", GetPlayerArmyLog() },
				{ "enemyArmy", GetArmyLog(scene.cpuPlayer) },
			});
		}

		public virtual void BattleEnd(BattleScene scene, bool win)
		{
			var log = new JObject();
			FillBattleEndLog(scene, log);
			Player.current.LogAction("battle." + category + ".end", log);
		}

		public virtual void Dispose()
		{
		}

		public static void ConfigureBattleResultBase(BattleScene scene, float goldFactor, float xpFactor)
		{
			// A missing side counts as zero leadership.
			var killed = scene.cpuPlayer ? CalcDeadLeadership(scene.cpuPlayer.totalArmy) : 0f;
			var lost = scene.userPlayer ? CalcDeadLeadership(scene.userPlayer.totalArmy) : 0f;

			BattleResult.isConfigured = true;
			// E.g. 40 killed leadership at a table rate of 2, with 10 reward gold and goldFactor
			// 1.5, gives round((80 + 10) * 1.5) = 135.
			BattleResult.goldPlus = Mathf.RoundToInt((killed * Tables.GoldPerLeadership + scene.GetRewardGold()) * goldFactor);
			// Healing cost scales with lost leadership only; neither factor applies.
			BattleResult.goldMinus = Mathf.RoundToInt(lost * Tables.HealingGoldPerLeadership);
			BattleResult.xp = Mathf.RoundToInt(killed * Tables.XPPerLeadership * xpFactor);

			var rewards = scene.GetRewardItemResources();
			if (rewards != null)
			{
				// Rewards are appended to any already stored, and the list is created on first
				// use.
				if (BattleResult.itemResources == null)
					BattleResult.itemResources = new List<ItemResource>(rewards.Count);
				BattleResult.itemResources.AddRange(rewards);
			}
		}

		public static float CalcFullLeadership(List<CreatureStack> army)
		{
			var result = 0f;
			// Full leadership is each stack's start count times its creature's leadership, summed;
			// a null army gives 0.
			for (var i = 0; army != null && i < army.Count; i++)
				result += army[i].startCount * (float)army[i].creature.metadata.leadership;
			return result;
		}

		public static float CalcDeadLeadership(List<CreatureStack> army)
		{
			var result = 0f;
			for (var i = 0; army != null && i < army.Count; i++)
				result += Mathf.Max(0, army[i].startCount - (army[i].isDead ? 0 : army[i].count)) * (float)army[i].creature.metadata.leadership;
			return result;
		}

		public static JArray GetPlayerArmyLog()
		{
			var log = new JArray(Player.PresetSlots);
			// Preset slots without a picked unit are skipped, so the array can be shorter than
			// PresetSlots.
			for (var i = 0; i < Player.PresetSlots; i++)
			{
				var unit = Player.current.GetPickedUnit(i);
				if (unit != null)
					log.Add(new JObject(2) { { "id", unit.name }, { "count", unit.amount } });
			}

			return log;
		}

		protected static JArray GetArmyLog(BattlePlayerBase player)
		{
			var log = new JArray();
			// A missing player yields an empty array.
			for (var i = 0; player && i < player.totalArmy.Count; i++)
			{
				var stack = player.totalArmy[i];
				log.Add(new JObject(3)
				{
					{ "id", stack.creature.metadata.className },
					{ "count", stack.isDead ? 0 : stack.count },
					{ "startCount", stack.startCount },
				});
			}

			return log;
		}

		public static void FillBattleEndLog(BattleScene scene, JObject log)
		{
			log["win"] = BattleResult.win;
			log["winMode"] = BattleResult.winMode.ToString();
			log["round"] = scene.currentRound;
			log["time"] = Mathf.RoundToInt(scene.battleTime);
			log["gold"] = BattleResult.gold;
			log["xp"] = BattleResult.xp;
			if (BattleResult.itemResources != null && BattleResult.itemResources.Count > 0)
			{
				var resources = new JArray(BattleResult.itemResources.Count);
				for (var i = 0; i < BattleResult.itemResources.Count; i++)
					resources.Add(new JObject(2) { { "id", BattleResult.itemResources[i].id }, { "count", BattleResult.itemResources[i].count } });
				log["itemResources"] = resources;
			}

			log["army"] = GetArmyLog(scene.userPlayer);
			log["enemyArmy"] = GetArmyLog(scene.cpuPlayer);
			// The AI round is logged only when AI battle was activated.
			if (scene.aiBattleActivatedRound != null)
				log["aiBattleRound"] = scene.aiBattleActivatedRound.Value;
		}
	}
}
