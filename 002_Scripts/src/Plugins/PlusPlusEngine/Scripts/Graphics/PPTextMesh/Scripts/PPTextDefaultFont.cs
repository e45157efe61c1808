/*
 * Watches a PPTextMesh and switches it to the Helvetica font under Resources/Fonts as soon as its
 * text holds a character the current font lacks. The check runs once in Awake and again on each
 * onTextChanged event until the component is destroyed.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class PPTextDefaultFont : MonoBehaviour
{
	public int fontSize = 32;
	public float lineSpacing = 1.43f;
	public FontStyle fontStyle = FontStyle.Bold;

	const string DefaultFont = "Helvetica"; 

	private PPTextMesh _text;
	private Renderer _renderer;

	private void Awake()
	{
		_text = GetComponent<PPTextMesh>();
		_renderer = GetComponent<Renderer>();

		if (_text != null && _renderer != null)
		{
			OnChanged(_text);
			_text.onTextChanged.AddListener(OnChanged);
		}
	}

	private void OnDestroy()
	{
		if (_text != null)
		{
			_text.onTextChanged.RemoveListener(OnChanged);
		}
	}

	void OnChanged(PPTextMesh t)
	{
		string s = t.textMesh.text;

		// Strips control, format and other \p{C} characters first, so that invisible characters
		// the font lacks do not trigger the fallback.
		s = Regex.Replace(s, @"\p{C}+", string.Empty);

		for (int i = 0; i < s.Length; i++)
		{
			// A single missing glyph is enough to switch the whole mesh to the fallback font.
			if (!t.textMesh.font.HasCharacter(s[i]))
			{
				ReconvertFontSettings();
				break;
			}
		}
	}

	void ReconvertFontSettings()
	{
		var current = new PPTextMesh.FontData();
		current.font = Resources.Load<Font>("Fonts/" + DefaultFont);
		if (current.font != null)
		{						
			_text.textMesh.font = current.font;			
			_text.textMesh.lineSpacing = lineSpacing;
			// When the text mesh is configured for retina, the size is doubled, so the default of
			// 32 becomes 64.
			_text.textMesh.fontSize = _text.isConfiguredForRetina ? fontSize * 2 : fontSize;
			_text.textMesh.fontStyle = fontStyle;
			// The renderer takes the fallback font's material so that it draws from that font's
			// glyph texture.
			_renderer.material = current.font.material;
		}
		else
		{
			Debug.LogError("Reconvert Font Error");
		}
	}
}
