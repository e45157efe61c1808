/*
 * Defines task kinds and a single task's progress. A task's target is a per-kind base times its
 * level (1 to 3), and its reward is 150 gold or 2 diamonds per level. Add advances value up to the
 * target. GetReward pays Player.current and logs the action. WriteJson and ReadJson store kind and
 * currency by enum name.
 */
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	public enum TaskKind
	{
		OpenChests,
		SpendDiamonds,
		WinBattles,
		EarnGold,
	}

	public enum TasksCostCurrency
	{
		Gold,
		Diamonds,
	}

	public class TasksProgress
	{
		/// <summary>
		/// Indexed by TaskKind, so its order must match the enum. For example, WinBattles at level
		/// 3 targets 2 × 3 = 6.
		/// </summary>
		private static readonly int[] TargetPerLevel = { 1, 20, 2, 500 };
		private const int GoldRewardPerLevel = 150;
		private const int DiamondsRewardPerLevel = 2;

		public TaskKind kind { get; private set; }

		public int level { get; private set; }

		public TasksCostCurrency currency { get; private set; }

		public int value { get; private set; }

		public int target
		{
			get { return TargetPerLevel[(int)kind] * level; }
		}

		public bool isCompleted
		{
			get { return value >= target; }
		}

		public int reward
		{
			get { return currency == TasksCostCurrency.Diamonds ? DiamondsRewardPerLevel * level : GoldRewardPerLevel * level; }
		}

		public TasksProgress(TaskKind kind, int level, TasksCostCurrency currency)
		{
			this.kind = kind;
			// Out-of-range levels are clamped, so a saved level of 5 reads back as 3.
			this.level = Mathf.Clamp(level, 1, 3);
			this.currency = currency;
		}

		public void Add(int amount)
		{
			// Capped at the target. For example, EarnGold level 2 (target 1000) at 900 plus 300
			// stays at 1000.
			value = Mathf.Min(target, value + amount);
		}

		public TasksCostCurrency GetCurrency()
		{
			return currency;
		}

		public string GetDescription()
		{
			// The localized pattern is formatted with the target, then the progress is appended,
			// for example (3/6).
			return string.Format(Localization.GetMessage("Tasks." + kind), target) + " (" + value + "/" + target + ")";
		}

		public string GetIconReward()
		{
			return currency == TasksCostCurrency.Diamonds ? "diamond" : "coin";
		}

		public void SetValueReward(PPTextMesh label)
		{
			label.text = reward.ToString();
		}

		public string DescriptionReward()
		{
			return currency == TasksCostCurrency.Diamonds
				? reward + " " + PPText.Decline(reward, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural"))
				: reward + " " + Localization.GetMessage("Common.Gold");
		}

		public void GetReward()
		{
			var player = Player.current;
			if (currency == TasksCostCurrency.Diamonds)
			{
				player.AddDiamonds(reward, "Task", kind.ToString());
			}
			else
			{
				player.AddGold(reward);
			}
			// The log key is diamonds or gold to match the currency actually paid.
			player.LogAction("task.reward", new JObject { { "kind", kind.ToString() }, { "level", level }, { currency == TasksCostCurrency.Diamonds ? "diamonds" : "gold", reward } });
		}

		public JObject WriteJson()
		{
			return new JObject { { "kind", kind.ToString() }, { "level", level }, { "currency", currency.ToString() }, { "value", value } };
		}

		public static TasksProgress ReadJson(JValue json)
		{
			if (json == null)
			{
				return null;
			}
			// A missing kind defaults to OpenChests and a missing level to 1. Any currency other
			// than the Diamonds name reads as Gold. Enum.Parse throws on an unknown kind name.
			var task = new TasksProgress(
				(TaskKind)System.Enum.Parse(typeof(TaskKind), json.String("kind", TaskKind.OpenChests.ToString())),
				json.Int("level", 1),
				json.String("currency") == TasksCostCurrency.Diamonds.ToString() ? TasksCostCurrency.Diamonds : TasksCostCurrency.Gold);
			// Clamped after construction, since target depends on the already clamped level.
			task.value = Mathf.Clamp(json.Int("value"), 0, task.target);
			return task;
		}
	}
}
