/*
 * A button polled every frame. It claims the first touch that begins inside its area and fires
 * when that touch ends still inside. It also fires on a cancel when TriggerOnCancel is set. If the
 * opacity controller is at zero, the button is disabled or it is not receiving input, it drops any
 * touch it holds.
 */
using UnityEngine;

public class PPButton : PPButtonBase, IPPOpacityControllable
{
	public bool exclusiveTouch;
	public PPOpacityController opacityController;

	private PPTouchInfo _currentTouch;
	private bool _parentEnabled = true;

	public void Start()
	{
		if (opacityController != null)
			opacityController.Register(this);
	}
	protected override void OnDestroy()
	{
		if (opacityController != null)
			opacityController.Unregister(this);
		base.OnDestroy();
	}

	public void Update()
	{
		// fireAction is true only on the frame where DoTap runs.
		fireAction = false;

		if (!_parentEnabled || !IsEnabled || !ShouldReceiveInput)
		{
			if (_currentTouch != null)
			{
				_currentTouch.Release();
				_currentTouch = null;
			}
			return;
		}

		bool fire = false;
		if (TriggerOnCancel && TouchLayer.Canceled)
			fire = true;

		if (_currentTouch != null)
		{
			switch (_currentTouch.State)
			{
				case PPTouchState.Canceled:
				{
					_currentTouch.Release();
					_currentTouch = null;
					break;
				}
				case PPTouchState.Ended:
				{
					try
					{
						if (CheckPosition(_currentTouch.Position))
						{
							fire = true;
							// A hit cancels the touch, and the finally block still releases it
							// even if CheckPosition throws.
							_currentTouch.Cancel();
						}
					}
					finally
					{
						_currentTouch.Release();
						_currentTouch = null;
					}
					break;
				}
			}
		}

		if (_currentTouch == null)
		{
			var touches = TouchLayer.Touches;
			// Only touches in the Began state are claimed, scanning from the last index.
			// exclusiveTouch chooses RetainExclusive over Retain.
			for (int i = touches.Count - 1; i >= 0; --i)
			{
				var touch = touches[i];
				if (touch.State != PPTouchState.Began) continue;

				if (CheckPosition(touch.Position))
				{
					_currentTouch = exclusiveTouch ? touch.RetainExclusive() : touch.Retain();
					break;
				}
			}
		}

		if (fire)
		{
			fireAction = true;
			DoTap();
		}
	}

	public void EnableRenderers(bool value)
	{
		foreach (var r in GetComponentsInChildren<Renderer>())
			r.enabled = value;
	}

	void IPPOpacityControllable.ControllerOpacityChanged(float value)
	{
		_parentEnabled = value > 0;
	}
}
