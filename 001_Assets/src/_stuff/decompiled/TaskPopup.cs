/*
 * Shows the player's task slots in a popup with a fixed number of visible containers and up/down
 * scrolling. From each slot the player can get a new task for diamonds, change a task (free when
 * an update is available, otherwise 15 diamonds), or claim a completed task's reward. OnConfigure
 * builds three slots and subscribes PreRefresh to the task events. Refresh then reconfigures every
 * slot from current progress, and OrganizeTask places the visible window into containers and
 * starts or stops the countdown. Claims go through PingOnCompleted, which checks the server first
 * and asks before granting a reward offline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

public class TaskPopup : Popup
{
	public TaskPopupSlot slotPrototype;

	public Transform[] taskContainers;

	public Transform tasksParent;

	public PPTextMesh[] times;

	public PPButtonBase okButton;

	public PPButtonBase upButton;

	public PPButtonBase downButton;

	public CooldownTaskUpdatePopup popupPrototype;

	/// <summary>
	/// Holds the three slots created in OnConfigure, indexed by task number, so slot i always shows
	/// GetProgress(i).
	/// </summary>
	private List<TaskPopupSlot> _slotTask;

	/// <summary>
	/// Index of the first slot shown in taskContainers. OrganizeTask clamps it to 0 through slot
	/// count minus container count.
	/// </summary>
	private int _startIndex;

	/// <summary>
	/// Non-null while the countdown runs, so a second countdown is never started on top of it.
	/// </summary>
	private IEnumerator _timerCoroutine;

	/// <summary>
	/// Non-null while a reward claim is in progress, so repeated taps on a completed slot cannot
	/// grant the reward twice.
	/// </summary>
	private IEnumerator _pingCoroutine;

	/// <summary>
	/// Re-reads progress for every slot by its index. A null progress means the slot has no task
	/// yet and is waiting out its timer.
	/// </summary>
	public void Refresh()
	{
		for (int i = 0; i < _slotTask.Count; i++)
		{
			TasksProgress progress = Player.current.tasks.GetProgress(i);
			_slotTask[i].Configure(progress, i);
		}
		OrganizeTask();
	}

	/// <summary>
	/// Matches the listener signature of the task events; the player argument is not used.
	/// </summary>
	public void PreRefresh(Player p)
	{
		Refresh();
	}

	protected override void OnPreConfigure()
	{
		_slotTask = new List<TaskPopupSlot>();
	}

	protected override void OnConfigure()
	{
		Player player = Player.current;
		// These listeners are removed in OnDestroy; otherwise the player's events would keep
		// calling into a destroyed popup.
		player.tasks.onAvailableUpdateTask.AddListener(PreRefresh);
		player.tasks.onChangeTasks.AddListener(PreRefresh);
		_startIndex = 0;
		// Each slot starts under tasksParent and is moved into a container by OrganizeTask.
		for (int i = 0; i < 3; i++)
		{
			TasksProgress tasksProgress = player.tasks.GetProgress(i);
			TaskPopupSlot taskPopupSlot = UnityEngine.Object.Instantiate(slotPrototype);
			taskPopupSlot.gameObject.SetActive(value: true);
			Utilities.AttachTo(taskPopupSlot.transform, tasksParent, Vector3.zero);
			// Links each slot's opacity to the popup's, so slots fade together with it.
			taskPopupSlot.opacityController.opacityController = opacityController;
			taskPopupSlot.Configure(tasksProgress, i);
			// All slots share one handler, which finds its slot through the button's
			// ComponentReference.
			taskPopupSlot.applyButton.Tap = OnApplyButtonTap;
			taskPopupSlot.applyButton.IsEnabled = true;
			_slotTask.Add(taskPopupSlot);
		}
		okButton.Tap = CloseHandler;
		// Both scroll buttons share one handler; the step comes from each button's Index.
		upButton.Tap = OnScrollTap;
		downButton.Tap = OnScrollTap;
		OrganizeTask();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Player.current.tasks.onAvailableUpdateTask.RemoveListener(PreRefresh);
		Player.current.tasks.onChangeTasks.RemoveListener(PreRefresh);
		if (_timerCoroutine != null)
		{
			StopCoroutine(_timerCoroutine);
			_timerCoroutine = null;
		}
	}

	private void OrganizeTask()
	{
		// Example: 3 slots and 2 containers give maxStartIndex 1, so the window shows slots 0-1 or
		// 1-2. With 3 or more containers it is 0 and both scroll buttons are disabled.
		int maxStartIndex = Mathf.Max(0, _slotTask.Count - taskContainers.Length);
		_startIndex = Mathf.Clamp(_startIndex, 0, maxStartIndex);
		upButton.IsEnabled = _startIndex > 0;
		downButton.IsEnabled = _startIndex < maxStartIndex;
		bool needTimer = false;
		for (int i = 0; i < _slotTask.Count; i++)
		{
			// Slot i goes into container i minus _startIndex when that falls in range. Other slots
			// are parked under tasksParent and hidden with opacity 0.
			int containerIndex = i - _startIndex;
			TasksProgress progress = Player.current.tasks.GetProgress(i);
			if (containerIndex >= 0 && containerIndex < taskContainers.Length)
			{
				Utilities.AttachTo(_slotTask[i].transform, taskContainers[containerIndex], Vector3.zero);
				_slotTask[i].opacityController.opacity = 1f;
				// The container's timer label is shown only when its slot has no task.
				times[containerIndex].opacity = ((progress != null) ? 0f : 1f);
				needTimer |= progress == null;
			}
			else
			{
				Utilities.AttachTo(_slotTask[i].transform, tasksParent, Vector3.zero);
				_slotTask[i].opacityController.opacity = 0f;
			}
			if (needTimer)
			{
				if (_timerCoroutine == null)
				{
					StartCoroutine(_timerCoroutine = TimerCoroutine());
				}
			}
			else if (_timerCoroutine != null)
			{
				StopCoroutine(_timerCoroutine);
				_timerCoroutine = null;
			}
		}
	}

	private void OnScrollTap(PPButtonBase button)
	{
		// The result is clamped by OrganizeTask, so stepping past either end leaves the window at
		// that edge.
		_startIndex += button.Index;
		OrganizeTask();
	}

	private void OnApplyButtonTap(PPButtonBase button)
	{
		TaskPopupSlot task = (TaskPopupSlot)button.ComponentReference;
		if (task == null)
		{
			return;
		}
		// Empty slot: offers to fetch a task now for taskDiamondCost, which the slot derives from
		// the remaining wait.
		if (task.progress == null)
		{
			PromptPopup promptPopup = PromptPopup.Create(string.Format(Localization.GetMessage("TaskPopup.GetNewTask"), task.taskDiamondCost, PPText.Decline(task.taskDiamondCost, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural"))), 1f, 1f);
			promptPopup.onResult = delegate(PromptPopup p)
			{
				if (p.result == PromptPopupResult.Yes)
				{
					// Diamonds are spent before the request. If GetTask fails, they are added back
					// and the failure is logged, so the player is not charged for nothing.
					if (!Player.current.SpendDiamonds(task.taskDiamondCost, "Task", "GetNew"))
					{
						DiamondShopPopup.ShowNotEnough();
					}
					else if (!Player.current.tasks.GetTask(task.numTask))
					{
						AlertPopup.Create(Localization.GetMessage("TaskPopup.ErrorGetNewTask"));
						Player.current.AddDiamonds(task.taskDiamondCost, "Task", "GetNew");
						Player.current.LogAction("task.get", new JObject(1)
						{
							{
								"failed",
								"true"
							}
						});
					}
					else
					{
						Player.current.LogAction("task.get", new JObject(1)
						{
							{
								"diamonds",
								-task.taskDiamondCost
							}
						});
						Player.current.Save(wait: false);
					}
				}
			};
		}
		else if (task.progress.isCompleted)
		{
			if (_pingCoroutine == null)
			{
				StartCoroutine(_pingCoroutine = PingOnCompleted(task));
			}
		}
		else if (Player.current.tasks.isAvailableUpdate)
		{
			PromptPopup promptPopup2 = PromptPopup.Create(Localization.GetMessage("TaskPopup.ChangeTask"), 1f, 1f);
			promptPopup2.onResult = delegate(PromptPopup p)
			{
				if (p.result == PromptPopupResult.Yes)
				{
					if (!Player.current.tasks.ChangeTask(task.numTask))
					{
						AlertPopup.Create(Localization.GetMessage("TaskPopup.ErrorChangeTask"));
					}
					else
					{
						Player.current.Save(wait: false);
					}
				}
			};
		}
		else
		{
			// Without a free update, a change costs a fixed 15 diamonds, with the same
			// refund-on-failure steps as getting a new task.
			PromptPopup promptPopup3 = PromptPopup.Create(string.Format(Localization.GetMessage("TaskPopup.ChangeTaskDiamond"), 15, PPText.Decline(15, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural"))), 1f, 1f);
			promptPopup3.onResult = delegate(PromptPopup p)
			{
				if (p.result == PromptPopupResult.Yes)
				{
					if (!Player.current.SpendDiamonds(15, "Task", "Update"))
					{
						DiamondShopPopup.ShowNotEnough();
					}
					else if (!Player.current.tasks.ChangeTask(task.numTask))
					{
						AlertPopup.Create(Localization.GetMessage("TaskPopup.ErrorChangeTaskDiamond"));
						Player.current.AddDiamonds(15, "Task", "Update");
						Player.current.LogAction("task.update", new JObject(1)
						{
							{
								"failed",
								"true"
							}
						});
					}
					else
					{
						Player.current.LogAction("task.update", new JObject(1)
						{
							{
								"diamonds",
								-15
							}
						});
						Player.current.Save(wait: false);
					}
				}
			};
		}
	}

	/// <summary>
	/// Runs each frame while any visible container maps to an empty slot. Container i maps to task
	/// i plus _startIndex, the same mapping OrganizeTask uses; the loop ends once no visible slot
	/// is empty.
	/// </summary>
	private IEnumerator TimerCoroutine()
	{
		while (true)
		{
			bool find = false;
			for (int i = 0; i < taskContainers.Length; i++)
			{
				int arg = i + _startIndex;
				TasksProgress progress = Player.current.tasks.GetProgress(arg);
				if (progress == null)
				{
					find = true;
					// Remaining seconds are floored before formatting, so 90.7 is shown as 90.
					times[i].text = string.Format(Localization.GetMessage("TaskPopup.TimerNewTask"), Utilities.MakeTime(Mathf.FloorToInt(Player.current.tasks.GetSecondsToTask(arg))));
				}
			}
			if (!find)
			{
				break;
			}
			yield return null;
		}
		// Cleared before Refresh so that OrganizeTask can start a new countdown if one is still
		// needed.
		_timerCoroutine = null;
		Refresh();
	}

	private IEnumerator PingOnCompleted(TaskPopupSlot task)
	{
		// Waits for the ping to finish, then until the loading popup object is destroyed (Unity's
		// object check turns false), before showing the next popup.
		LoadingPopup loading = LoadingPopup.Create(Localization.GetMessage("RegisterProvider.Connection"), 0.5f, 1f);
		using (RemoteRequestSecure remoteRequest = Remote.current.Ping())
		{
			while (remoteRequest.status == RemoteRequestStatus.Working)
			{
				yield return null;
			}
			loading.Close();
			while (loading)
			{
				yield return null;
			}
			// On a ping error, the reward is granted only if the player accepts the offline
			// prompt. _pingCoroutine stays set until that prompt is answered, which blocks further
			// claims.
			if (remoteRequest.status == RemoteRequestStatus.Error)
			{
				PromptPopup promptPopup = PromptPopup.Create(Localization.GetMessage("TaskPopup.OfflineMode"), 1f, 1f);
				promptPopup.onResult = delegate(PromptPopup p)
				{
					if (p.result == PromptPopupResult.Yes)
					{
						AlertPopup.Create(string.Format(Localization.GetMessage("TaskPopup.Received"), task.progress.DescriptionReward()));
						task.progress.GetReward();
						Player.current.tasks.DeleteTask(task.numTask);
						Player.current.Save(wait: false);
					}
					_pingCoroutine = null;
				};
			}
			else
			{
				AlertPopup.Create(string.Format(Localization.GetMessage("TaskPopup.Received"), task.progress.DescriptionReward()));
				// Reward is granted, then the task is deleted, then the player is saved, in the
				// same order as in the offline branch.
				task.progress.GetReward();
				Player.current.tasks.DeleteTask(task.numTask);
				Player.current.Save(wait: false);
				_pingCoroutine = null;
			}
		}
	}
}
