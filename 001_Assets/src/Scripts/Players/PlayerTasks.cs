/*
 * Manages three task slots. Each slot holds either a TasksProgress or, when empty, a countdown
 * until a new random task is drawn. Step drives both the per-slot countdowns and a shared cooldown
 * on changing tasks. Every change to the slots fires onChangeTasks with Player.current. MakeTask
 * draws the kind, level and reward currency from the player's random source for the Tasks purpose.
 * WriteJson and ReadJson round-trip the slots and the cooldown, with an empty slot stored as just
 * its remaining seconds.
 */
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	public class PlayerTasks
	{
		public const int Slots = 3;
		public const float NewTaskSeconds = 3f * 3600f;
		public const float ChangeSeconds = 3600f;

		private readonly TasksProgress[] _tasks = new TasksProgress[Slots];
		private readonly float[] _secondsToTask = new float[Slots];

		public readonly Event<Player> onAvailableUpdateTask = new Event<Player>();

		public readonly Event<Player> onChangeTasks = new Event<Player>();

		public float secondsToChange { get; private set; }

		public bool isAvailableUpdate
		{
			get { return secondsToChange <= 0f; }
		}

		public TasksProgress GetProgress(int index)
		{
			return index >= 0 && index < Slots ? _tasks[index] : null;
		}

		public float GetSecondsToTask(int index)
		{
			// Only empty slots report a countdown; occupied or out-of-range slots return 0.
			return index >= 0 && index < Slots && _tasks[index] == null ? _secondsToTask[index] : 0f;
		}

		public bool GetTask(int index)
		{
			if (index < 0 || index >= Slots || _tasks[index] != null)
			{
				return false;
			}
			// Draws a task of any kind and clears the slot's countdown.
			_tasks[index] = MakeTask(null);
			_secondsToTask[index] = 0f;
			onChangeTasks.Fire(Player.current);
			return true;
		}

		public bool ChangeTask(int index)
		{
			var task = GetProgress(index);
			// Missing or completed tasks can't be swapped. The replacement below excludes the
			// current kind.
			if (task == null || task.isCompleted)
			{
				return false;
			}
			_tasks[index] = MakeTask(task.kind);
			// The cooldown starts only when it has already run out, so a change made while it is
			// running does not restart it.
			if (isAvailableUpdate)
			{
				secondsToChange = ChangeSeconds;
			}
			onChangeTasks.Fire(Player.current);
			return true;
		}

		public void DeleteTask(int index)
		{
			if (GetProgress(index) == null)
			{
				return;
			}
			_tasks[index] = null;
			// An emptied slot waits three hours before Step refills it.
			_secondsToTask[index] = NewTaskSeconds;
			onChangeTasks.Fire(Player.current);
		}

		public void Report(TaskKind kind, int amount)
		{
			bool changed = false;
			foreach (var task in _tasks)
			{
				// A non-positive amount is ignored. Every matching unfinished task receives the
				// amount, so two slots of the same kind both advance.
				if (task == null || task.kind != kind || task.isCompleted || amount <= 0)
				{
					continue;
				}
				task.Add(amount);
				changed = true;
			}
			if (changed)
			{
				onChangeTasks.Fire(Player.current);
			}
		}

		public void Step(float dt)
		{
			if (secondsToChange > 0f)
			{
				secondsToChange = Mathf.Max(0f, secondsToChange - dt);
				// Fires only on the step that brings the cooldown to zero, because the outer check
				// skips every later step.
				if (isAvailableUpdate)
				{
					onAvailableUpdateTask.Fire(Player.current);
				}
			}
			for (int i = 0; i < Slots; i++)
			{
				if (_tasks[i] != null)
				{
					continue;
				}
				// May go below zero; GetTask then fills the slot and resets the countdown to 0.
				_secondsToTask[i] -= dt;
				if (_secondsToTask[i] <= 0f)
				{
					GetTask(i);
				}
			}
		}

		private static TasksProgress MakeTask(TaskKind? not)
		{
			var player = Player.current;
			int kinds = System.Enum.GetValues(typeof(TaskKind)).Length;
			// With an excluded kind, the range is one value smaller and any draw at or above the
			// excluded index shifts up by one. For example, excluding kind 1, a draw of 1 becomes
			// 2, so kind 1 is skipped.
			int kind = player.GetRandomValue(LibPurpose.Tasks, 0, not.HasValue ? kinds - 1 : kinds);
			if (not.HasValue && kind >= (int)not.Value)
			{
				kind++;
			}
			int level = player.GetRandomValue(LibPurpose.Tasks, 1, 4);
			// Only level 3 tasks can pay in diamonds, and then only when a further draw returns 0.
			var currency = level == 3 && player.GetRandomValue(LibPurpose.Tasks, 0, 2) == 0 ? TasksCostCurrency.Diamonds : TasksCostCurrency.Gold;
			return new TasksProgress((TaskKind)kind, level, currency);
		}

		public JObject WriteJson()
		{
			var slots = new JArray(Slots);
			for (int i = 0; i < Slots; i++)
			{
				// An empty slot is saved as an object holding only seconds; ReadJson tells it
				// apart by its missing kind key.
				slots.Add(_tasks[i] != null ? _tasks[i].WriteJson() : new JObject { { "seconds", _secondsToTask[i] } });
			}
			return new JObject { { "slots", slots }, { "secondsToChange", secondsToChange } };
		}

		public void ReadJson(JValue json)
		{
			var slots = json == null ? null : json.Array("slots");
			for (int i = 0; i < Slots; i++)
			{
				var slot = slots != null && i < slots.Count ? slots[i] : null;
				// A slot absent from the array gets a new task. A saved slot without kind stays
				// empty and restores its countdown below.
				_tasks[i] = slot == null ? MakeTask(null) : TasksProgress.ReadJson(slot.Value("kind") != null ? slot : null);
				_secondsToTask[i] = _tasks[i] == null ? Mathf.Max(0f, slot.Float("seconds")) : 0f;
			}
			// A missing or negative cooldown becomes 0, so changing a task is available at once.
			secondsToChange = json == null ? 0f : Mathf.Max(0f, json.Float("secondsToChange"));
			onChangeTasks.Fire(Player.current);
		}
	}
}
