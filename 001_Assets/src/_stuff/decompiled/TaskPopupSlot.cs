/*
 * Fills one task card from a TasksProgress and its task index. It first hides every optional part,
 * then shows the parts that fit the slot's case: no task (pay to get), completed (claim), free
 * change, or 15-diamond change. It also computes taskDiamondCost, which TaskPopup reads when
 * offering to buy a new task.
 */
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

public class TaskPopupSlot : MonoBehaviour
{
	public PPOpacityController opacityController;

	public PPOpacityController iconStarsOpacity;

	public PPOpacityController panelOpacity;

	public PPOpacityController getOpacity;

	public PPOpacityController changeOpacity;

	public PPOpacityController costOpacity;

	public PPOpacityController payChangeOpacity;

	public PPOpacityController payTaskOpacity;

	public PPOpacityController[] starsOpacity;

	public PPSprite costIcon;

	public PPSprite completeIcon;

	public PPSprite completeOverlay;

	public PPTextMesh costValue;

	public PPTextMesh description;

	public PPTextMesh costUpdateLabel;

	public PPTextMesh costGetLabel;

	/// <summary>
	/// TaskPopup assigns the Tap handler.
	/// </summary>
	public PPButtonBase applyButton;

	public TasksProgress progress { get; private set; }

	public int numTask { get; private set; }

	public int taskDiamondCost { get; private set; }

	public void Configure(TasksProgress progress, int numTask)
	{
		Player player = Player.current;
		this.progress = progress;
		this.numTask = numTask;
		// Everything is reset first because the slot is reconfigured in place on each refresh.
		getOpacity.opacity = 0f;
		changeOpacity.opacity = 0f;
		costOpacity.opacity = 0f;
		completeIcon.opacity = 0f;
		iconStarsOpacity.opacity = 0f;
		panelOpacity.opacity = 0f;
		payChangeOpacity.opacity = 0f;
		payTaskOpacity.opacity = 0f;
		completeOverlay.Play("icon_glass");
		// Cost is the minutes left to wait divided by taskDiamondCostTimeFactor, rounded up. For
		// example, 300 s with a factor of 2 gives ceil(300 / 120) = 3. This is computed even when
		// the slot already has a task.
		taskDiamondCost = Mathf.CeilToInt(Player.current.tasks.GetSecondsToTask(this.numTask) / (60f * Player.current.cache.vars.taskDiamondCostTimeFactor));
		if (starsOpacity != null)
		{
			for (int i = 0; i < starsOpacity.Length; i++)
			{
				starsOpacity[i].opacity = 0f;
			}
		}
		if (this.progress == null)
		{
			payTaskOpacity.opacity = 1f;
			costGetLabel.text = taskDiamondCost.ToString();
			return;
		}
		// Level n lights star n minus 1. Levels outside 1 through the array length light no star.
		if (starsOpacity != null && this.progress.level - 1 >= 0 && this.progress.level - 1 < starsOpacity.Length)
		{
			starsOpacity[this.progress.level - 1].opacity = 1f;
		}
		iconStarsOpacity.opacity = 1f;
		panelOpacity.opacity = 1f;
		costOpacity.opacity = 1f;
		if (this.progress.isCompleted)
		{
			getOpacity.opacity = 1f;
			completeIcon.opacity = 1f;
			completeOverlay.Play("icon_glass_green");
		}
		else if (player.tasks.isAvailableUpdate)
		{
			changeOpacity.opacity = 1f;
		}
		else
		{
			payChangeOpacity.opacity = 1f;
			// Matches the fixed 15-diamond price that TaskPopup charges for a change.
			costUpdateLabel.text = 15.ToString();
		}
		costIcon.Play(this.progress.GetIconReward());
		this.progress.SetValueReward(costValue);
		// The description is wrapped at 54 before display.
		description.text = PPText.WrapRich(this.progress.GetDescription(), 54);
	}
}
