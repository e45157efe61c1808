/*
 * Single-line keyboard text field with its own touch handling. Each frame, Update follows a touch
 * that begins inside touchArea and gives focus when that touch ends inside. While focused, it
 * appends Input.inputString to the buffer, applies backspace and enter, and drops focus on enter
 * or on a touch that begins outside. ChangeState raises onStateChanged, edits raise onTextChanged,
 * and finishing raises onDone with true for enter and false for tapping away. A parent opacity of
 * zero blocks touches through _parentEnabled.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Events;

public class TextInput : MonoBehaviour, IPPOpacityControllable
{
	[System.Serializable]
	public class StateChangedEvent : UnityEvent<TextInput>
	{
	}

	[System.Serializable]
	public class TextChangedEvent : UnityEvent<TextInput>
	{
	}

	[System.Serializable]
	public class DoneEvent : UnityEvent<TextInput, bool>
	{
	}

	/// <summary>
	/// Polled by Update and mirrored into _isEnabled, so each change fires a single state change.
	/// </summary>
	public bool isEnabled = true;

	public bool shouldReceiveInput = true;

	/// <summary>
	/// Local rect, offset from the transform position and scaled by lossyScale in CheckPosition.
	/// </summary>
	public Rect touchArea;

	public PPOpacityController opacityController;

	public StateChangedEvent onStateChanged = new StateChangedEvent();

	public TextChangedEvent onTextChanged = new TextChangedEvent();

	public DoneEvent onDone = new DoneEvent();

	protected Transform _transform;

	private bool _started;

	private PPTouchLayer _touchLayer;

	private Rect _rect;

	/// <summary>
	/// Frame number of the last _rect computation.
	/// </summary>
	private int _lastRect;

	private TextInputState _state;

	private bool _isEnabled;

	/// <summary>
	/// A touch retained because it began inside while unfocused; it must be released whenever it is
	/// dropped.
	/// </summary>
	private PPTouchInfo _currentTouch;

	private bool _isFocused;

	private bool _parentEnabled = true;

	private StringBuilder _text = new StringBuilder();

	public PPTouchLayer touchLayer
	{
		get
		{
			// Looked up lazily; falls back to the ground layer when no TouchLayerArea is found.
			if (_touchLayer == null)
			{
				TouchLayerArea touchLayerArea = TouchLayerArea.FindLayer(this);
				_touchLayer = (touchLayerArea ? touchLayerArea.Layer : PPTouchManager.current.groundLayer);
			}
			return _touchLayer;
		}
		set
		{
			_touchLayer = value;
		}
	}

	/// <summary>
	/// Returns the live buffer, which TextInputControl writes and truncates directly.
	/// </summary>
	public StringBuilder text => _text;

	public TextInputState state => _state;

	public void SetFocused(bool focused)
	{
		// Runs Start's setup first, so focus set before the first frame begins from the right
		// enabled state.
		if (!_started)
		{
			Start();
		}
		if (_isFocused != focused)
		{
			_isFocused = focused;
			// Drops any half-finished tap so it cannot toggle focus again.
			if (_currentTouch != null)
			{
				_currentTouch.Release();
				_currentTouch = null;
			}
			if (!_isEnabled)
			{
				ChangeState(TextInputState.Disabled);
			}
			else
			{
				ChangeState((!focused) ? TextInputState.Normal : TextInputState.Focused);
			}
		}
	}

	protected void Awake()
	{
		_transform = base.transform;
	}

	protected void Start()
	{
		if (!_started)
		{
			_started = true;
			if (opacityController != null)
			{
				opacityController.Register(this);
			}
			_isEnabled = isEnabled;
			ChangeState((!_isEnabled) ? TextInputState.Disabled : TextInputState.Normal);
		}
	}

	protected void Update()
	{
		// Disabling, a zero-opacity parent or shouldReceiveInput false releases a pending touch,
		// but focus is kept.
		bool canReceive = isEnabled && _parentEnabled && shouldReceiveInput;
		if (!canReceive && _currentTouch != null)
		{
			_currentTouch.Release();
			_currentTouch = null;
		}
		if (isEnabled != _isEnabled)
		{
			_isEnabled = isEnabled;
			ChangeState((!_isEnabled) ? TextInputState.Disabled : TextInputState.Normal);
		}
		if (!isEnabled)
		{
			return;
		}
		bool tapped = false;
		// A tap completes only when the tracked touch ends inside the area. Ending outside just
		// releases it.
		if (!_isFocused && _currentTouch != null)
		{
			switch (_currentTouch.State)
			{
			case PPTouchState.Canceled:
				_currentTouch.Release();
				_currentTouch = null;
				break;
			case PPTouchState.Ended:
				try
				{
					if (CheckPosition(_currentTouch.Position))
					{
						tapped = true;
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
		if (_currentTouch == null || _isFocused)
		{
			PPTouchLayer.TouchesCollection touches = touchLayer.Touches;
			// Scans from the last touch back and only acts on touches in the Began state; at most
			// one touch acts per frame.
			for (int index = touches.Count - 1; index >= 0; index--)
			{
				PPTouchInfo touch = touches[index];
				if (touch.State != PPTouchState.Began)
				{
					continue;
				}
				bool inside = CheckPosition(touch.Position);
				if (inside && !_isFocused)
				{
					_currentTouch = touch.Retain();
					break;
				}
				// A touch that begins outside while focused ends editing as a cancel, so onDone
				// gets false.
				if (!inside && _isFocused)
				{
					_isFocused = false;
					if (onDone != null)
					{
						onDone.Invoke(this, arg1: false);
					}
					ChangeState(TextInputState.Normal);
					break;
				}
			}
		}
		// Focus is applied after the scan, so the tapping touch cannot also unfocus in the same
		// frame.
		if (tapped && !_isFocused)
		{
			_isFocused = true;
			ChangeState(TextInputState.Focused);
		}
		if (!_isFocused)
		{
			return;
		}
		string inputString = Input.inputString;
		bool changed = false;
		bool done = false;
		// Enter stops processing, and any characters after it in that frame are dropped. Backspace
		// on empty text is ignored.
		for (int i = 0; i < inputString.Length; i++)
		{
			char c = inputString[i];
			switch (c)
			{
			case '\n':
			case '\r':
				done = true;
				break;
			case '\b':
				if (_text.Length > 0)
				{
					_text.Length--;
					changed = true;
				}
				break;
			default:
				_text.Append(c);
				changed = true;
				break;
			}
			if (done)
			{
				break;
			}
		}
		// Fires at most once per frame, after all characters are applied.
		if (changed && onTextChanged != null)
		{
			onTextChanged.Invoke(this);
		}
		if (done)
		{
			if (onDone != null)
			{
				onDone.Invoke(this, arg1: true);
			}
			_isFocused = false;
			ChangeState(TextInputState.Normal);
		}
	}

	protected void OnDestroy()
	{
		if (opacityController != null)
		{
			opacityController.Unregister(this);
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = (isEnabled ? Color.yellow : Color.gray);
		Vector3 position = base.transform.position;
		Vector3 lossyScale = base.transform.lossyScale;
		Rect rect = touchArea;
		// Outlines touchArea at the same position and scale that CheckPosition uses.
		Gizmos.DrawLine(new Vector3(position.x + rect.xMin * lossyScale.x, position.y + rect.yMin * lossyScale.y, position.z), new Vector3(position.x + rect.xMax * lossyScale.x, position.y + rect.yMin * lossyScale.y, position.z));
		Gizmos.DrawLine(new Vector3(position.x + rect.xMax * lossyScale.x, position.y + rect.yMin * lossyScale.y, position.z), new Vector3(position.x + rect.xMax * lossyScale.x, position.y + rect.yMax * lossyScale.y, position.z));
		Gizmos.DrawLine(new Vector3(position.x + rect.xMax * lossyScale.x, position.y + rect.yMax * lossyScale.y, position.z), new Vector3(position.x + rect.xMin * lossyScale.x, position.y + rect.yMax * lossyScale.y, position.z));
		Gizmos.DrawLine(new Vector3(position.x + rect.xMin * lossyScale.x, position.y + rect.yMax * lossyScale.y, position.z), new Vector3(position.x + rect.xMin * lossyScale.x, position.y + rect.yMin * lossyScale.y, position.z));
	}

	private void ChangeState(TextInputState state)
	{
		if (_state == state)
		{
			return;
		}
		TextInputState previous = _state;
		_state = state;
		if (onStateChanged != null)
		{
			// A move between two non-Normal states, such as Focused to Disabled, first reports a
			// passing Normal. _state is then restored before the final event, so listeners always
			// see Normal in between.
			if (state != TextInputState.Normal && previous != TextInputState.Normal)
			{
				_state = TextInputState.Normal;
				onStateChanged.Invoke(this);
				_state = state;
			}
			onStateChanged.Invoke(this);
		}
	}

	private bool CheckPosition(Vector2 p)
	{
		// Computed once per frame. Example: position (100, 50), touchArea (-10, -5, 20, 10) and
		// lossyScale 2 give x 80, y 40, width 40, height 20.
		if (_lastRect != Time.frameCount)
		{
			_lastRect = Time.frameCount;
			Vector3 position = _transform.position;
			Vector3 lossyScale = _transform.lossyScale;
			_rect.Set(position.x + touchArea.x * lossyScale.x, position.y + touchArea.y * lossyScale.y, touchArea.width * lossyScale.x, touchArea.height * lossyScale.y);
		}
		return _rect.Contains(p);
	}

	void IPPOpacityControllable.ControllerOpacityChanged(float value)
	{
		// Any positive opacity enables input again.
		_parentEnabled = value > 0f;
	}
}
