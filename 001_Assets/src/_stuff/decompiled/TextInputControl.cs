/*
 * Shows a TextInput's buffer on the same object's PPTextMesh and caps its length at maxLength,
 * where zero or less means no cap. While the input is focused, it tints the text and runs a
 * blinking caret. Otherwise it shows the plain text, or emptyPlaceholder when the text is empty.
 * Start seeds the buffer from the mesh's text and subscribes to the input's events, which drive
 * all later updates.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(TextInput), typeof(PPTextMesh))]
public class TextInputControl : MonoBehaviour
{
	public int maxLength;

	public string emptyPlaceholder;

	public Color focusedColor = Color.white;

	private TextInput _input;

	private PPTextMesh _text;

	private IEnumerator _blinkingCoroutine;

	/// <summary>
	/// Last committed text without the caret; this is what the text getter returns.
	/// </summary>
	private string _displayText;

	/// <summary>
	/// Cached caret variants, where null means rebuild on next use.
	/// </summary>
	private string _noBlinkText;

	private string _blinkText;

	private bool _blink;

	private Color _startColor;

	public string text
	{
		get
		{
			return _displayText;
		}
		set
		{
			if (value == null)
			{
				value = string.Empty;
			}
			// Clears and refills the buffer, then calls the change handler directly, because
			// writing the buffer does not raise onTextChanged.
			_input.text.Length = 0;
			_input.text.Append(value, 0, (maxLength > 0) ? Mathf.Min(maxLength, value.Length) : value.Length);
			OnInputTextChanged(_input);
		}
	}

	private void Awake()
	{
		_text = GetComponent<PPTextMesh>();
		_text.richTextOpacity = true;
		_input = GetComponent<TextInput>();
	}

	private void Start()
	{
		if (maxLength > 0)
		{
			_input.text.EnsureCapacity(maxLength);
		}
		_startColor = _text.color;
		string text = _text.text ?? string.Empty;
		_input.text.Length = 0;
		_input.text.Append(text, 0, (maxLength > 0) ? Mathf.Min(maxLength, text.Length) : text.Length);
		_displayText = _input.text.ToString();
		_input.onStateChanged.AddListener(OnInputStateChanged);
		_input.onTextChanged.AddListener(OnInputTextChanged);
		OnInputStateChanged(_input);
	}

	private void OnInputTextChanged(TextInput input)
	{
		StringBuilder text = input.text;
		int length = text.Length;
		if (maxLength > 0)
		{
			length = Mathf.Min(maxLength, length);
		}
		// Truncates the buffer in place, so characters typed past maxLength are discarded in
		// TextInput as well.
		if (text.Length > length)
		{
			text.Length = length;
		}
		string current = _displayText ?? string.Empty;
		// Compares lengths first, then characters from the end. If nothing differs, the mesh is
		// left untouched.
		bool changed = ((length != current.Length) ? true : false);
		if (!changed)
		{
			for (int i = length - 1; i >= 0; i--)
			{
				if (text[i] != current[i])
				{
					changed = true;
					break;
				}
			}
		}
		if (changed)
		{
			_displayText = (current = text.ToString());
			if (_blinkingCoroutine != null)
			{
				// One visible caret and one fully transparent caret, so the text keeps the same
				// width in both blink phases.
				_blinkText = _displayText + "|";
				_noBlinkText = _displayText + "<color=#00000000>|</color>";
				_text.text = ((!_blink) ? _noBlinkText : _blinkText);
			}
			else
			{
				_text.text = current;
			}
		}
	}

	private void OnInputStateChanged(TextInput input)
	{
		if (input.state == TextInputState.Focused)
		{
			_text.color = focusedColor;
			if (_blinkingCoroutine == null)
			{
				StartCoroutine(_blinkingCoroutine = BlinkingCoroutine());
			}
			return;
		}
		_text.color = _startColor;
		if (_blinkingCoroutine != null)
		{
			StopCoroutine(_blinkingCoroutine);
			_blinkingCoroutine = null;
		}
		// When unfocused, shows the text or the placeholder. The caret caches are cleared so the
		// next focus builds them from the current text.
		_text.text = ((!string.IsNullOrEmpty(_displayText)) ? _displayText : (emptyPlaceholder ?? string.Empty));
		_blinkText = null;
		_noBlinkText = null;
	}

	private IEnumerator BlinkingCoroutine()
	{
		// Alternates half-second phases. Time counts down by deltaTime, so a phase may overrun by
		// up to one frame.
		while (true)
		{
			_blink = true;
			if (_blinkText == null)
			{
				_blinkText = _displayText + "|";
			}
			_text.text = _blinkText;
			float time = 0.5f;
			while (time > 0f)
			{
				yield return null;
				time -= Time.deltaTime;
			}
			_blink = false;
			if (_noBlinkText == null)
			{
				_noBlinkText = _displayText + "<color=#00000000>|</color>";
			}
			_text.text = _noBlinkText;
			time = 0.5f;
			while (time > 0f)
			{
				yield return null;
				time -= Time.deltaTime;
			}
		}
	}
}
