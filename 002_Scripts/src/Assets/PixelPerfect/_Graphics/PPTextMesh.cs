/*
 * Drives a Unity TextMesh by owning its color alpha, which carries an opacity combining a parent
 * controller's value with the component's own. Optionally it also rewrites the alpha of every
 * <color=#...> rich text tag so tinted runs fade too. Start runs once, in play mode only, and
 * picks the font and material: on retina platforms a double-size font or a size-suffixed font from
 * Resources/Fonts, optionally with a copy of baseMaterial shared through a static,
 * reference-counted cache. Each text change fires onTextChanged and may switch once to a locale
 * fallback font when glyphs are missing.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using System;
using System.Text;

using RalteNex;

[AddComponentMenu("PP Graphics/Text Mesh")]
[RequireComponent(typeof(TextMesh))]
[RequireComponent(typeof(MeshRenderer))]
public class PPTextMesh : MonoBehaviour, IPPOpacityControllable, IPPOpaque {

	public float startOpacity = 1.0f;

	public Font doubleSizeFont;
	public Material doubleSizeFontMaterial;
	public Material baseMaterial;
	public PPOpacityController opacityController;
	/// <summary>
	/// When set, color tags are normalized to 8-digit RGBA, and their alpha digits are rewritten on
	/// each opacity change.
	/// </summary>
	public bool richTextOpacity = false;

	public bool isLocalized = false;

	#region Internal logic

	public Event<PPTextMesh> onTextChanged = new Event<PPTextMesh>();

	private TextMesh _textMesh;
	private float _textMeshSize;
	private bool _textMeshLoaded;
	private Renderer _renderer;

	private bool _started;
	private float _opacity = 1.0f;
	private bool _opacityChanged = false;

	private float _parentOpacity = 1.0f;
	private float _effectiveOpacity = 1.0f;

	public float opacity
	{
		// Before Start, an unset opacity reads the clamped startOpacity; Start copies it into
		// _opacity.
		get { return _started || _opacityChanged ? _opacity : Mathf.Clamp01(startOpacity); }
		set {
			_opacityChanged = true;
			value = Mathf.Clamp01(value);
			if(value == _opacity)
				return;
			_opacity = value;
			if(!_started)
				return;
			RecalculateOpacity(false);
		}
	}

	public Color color
	{
		// Alpha belongs to opacity, so the getter reports it as 1 and the setter keeps the current
		// alpha.
		get {
			if(textMesh == null)
				return Color.clear;
			Color color = textMesh.color;
			color.a = 1.0f;
			return color;
		}
		set {
			if(textMesh == null)
				return;
			value.a = textMesh.color.a;
			textMesh.color = value;
		}
	}

	private StringBuilder _alphaTextBuilder;
	private string _alphaText;
	/// <summary>
	/// Each entry holds the index of a tracked tag's two alpha hex digits in _alphaTextBuilder,
	/// plus that tag's own alpha as 0..1.
	/// </summary>
	private List<AlphaPosition> _alphaPositions;

	private struct AlphaPosition
	{
		public float originalAlpha;
		public int index;
	}

	public string text
	{
		// In rich opacity mode this returns the text as assigned, not the rewritten string held by
		// the TextMesh.
		get { return textMesh != null ? richTextOpacity ? _alphaText : textMesh.text : null; }
		set {
			if(textMesh != null) {
				if(richTextOpacity) {
					// A changed tagged text reaches the TextMesh through a forced opacity pass;
					// before Start it waits for Start's own pass.
					if(AssignRichOpacityText(value) && _started)
						RecalculateOpacity(true);
				} else {
					textMesh.text = value;
					OnTextChanged(value);
				}
			}
		}
	}

	internal class MaterialData
	{
		public Material material;
		public int refCount;
	}

	internal struct FontData
	{
		public Font font;
		public Dictionary<int, MaterialData> customMaterials;
	}

	/// <summary>
	/// Keyed by font name and shared by every instance. It also stores failed Resources loads as
	/// null fonts, so they are not loaded again.
	/// </summary>
	internal static Dictionary<string, FontData> _fontCache = new Dictionary<string, FontData>();

	private MaterialData _specialMaterialData;

	public TextMesh textMesh
	{
		get {
			// Loaded on first access. With isLocalized, the TextMesh's authored text serves as the
			// localization key and is replaced by the looked-up message.
			if(!_textMeshLoaded) {
				_textMeshLoaded = true;
				_textMesh = GetComponent<TextMesh>();
				if(_textMesh != null) {
					_textMeshSize = _textMesh.characterSize;
					if(isLocalized) {
						string key = _textMesh.text;
						string value = Localization.GetMessage(key);

						string processed = PrepareLocalized(key, value, 0);
						if(richTextOpacity)
							AssignRichOpacityText(processed);
						else {
							_textMesh.text = processed;
							OnTextChanged(processed);
						}
					}
					else if(richTextOpacity)
						AssignRichOpacityText(_textMesh.text);
				}
			}
			return _textMesh;
		}
	}

	public bool isConfiguredForRetina
	{
		get;
		private set;
	}

	void Awake()
	{
		// Hides the text until Start sets the real alpha. Without a TextMesh the load flag is
		// reset, so a later access tries again.
		if(textMesh != null) {
			Color c = textMesh.color;
			c.a = 0.0f;
			textMesh.color = c;
		}
		else
			_textMeshLoaded = false;
	}

	public void Initialize()
	{
		// Runs Start's setup on demand; repeat calls do nothing once started.
		Start();
	}

	bool _fallback = false;

	public void SetLocalizedText(string key, string value, int wrap = 0)
	{
		if(textMesh == null)
			return;
			
		value = PrepareLocalized(key, value, wrap);

		if(richTextOpacity) {
			if(AssignRichOpacityText(value) && _started)
				RecalculateOpacity(true);
		}
		else {
			textMesh.text = value;
			OnTextChanged(value);
		}
	}

	public void SetLocalizedText(string key, int wrap = 0)
	{
		SetLocalizedText(key, Localization.GetMessage(key), wrap);
	}

	/// <summary>
	/// Uses _textMesh directly; every caller reads textMesh first, which loads it.
	/// </summary>
	private string PrepareLocalized(string key, string value, int wrap)
	{
		if(value == null)
			value = string.Empty;

		// An optional key + ".Size" entry multiplies the authored characterSize when positive, and
		// retina halves the result: authored 0.1 with 1.5 on retina gives 0.075.
		float characterSizeMultiplier;
		_textMesh.characterSize = Localization.TryGetFloat(key + ".Size", out characterSizeMultiplier) && characterSizeMultiplier > 0.0f
			? characterSizeMultiplier * _textMeshSize * (isConfiguredForRetina ? 0.5f : 1.0f)
				: _textMeshSize * (isConfiguredForRetina ? 0.5f : 1.0f);

		int localizationWrap;
		// A key + ".Wrap" entry overrides the wrap argument, and only a positive width wraps.
		if(Localization.TryGetInt(key + ".Wrap", out localizationWrap))
			wrap = localizationWrap;
		if(wrap > 0)
			value = PPText.WrapRich(value, wrap);

		return value;
	}

	void Start()
	{
		if(_started || !Application.isPlaying)
			return;

		if(!_opacityChanged)
			_opacity = Mathf.Clamp01(startOpacity);
			
		if(opacityController != null)
			opacityController.Register(this);

		_renderer = GetComponent<Renderer>();

		Font bestFont = textMesh.font;
		// Static fonts give 0 here; a nonzero size means a dynamic font whose size is set on the
		// TextMesh.
		int newFontSize = bestFont.dynamic ? textMesh.fontSize : 0;

		Material bestMaterial = _renderer.sharedMaterial;
		// On retina, characterSize is halved while the font or font size is doubled.
		if(Array.IndexOf(PPGraphicsCore.current.platformTags, "retina") >= 0) {
			isConfiguredForRetina = true;

			bool overriden = false;
			if(doubleSizeFont != null) {
				bestFont = doubleSizeFont;
				bestMaterial = bestFont.material;
				overriden = true;
			}

			if(newFontSize > 0)
				newFontSize *= 2;

			textMesh.characterSize *= 0.5f;

			if(doubleSizeFontMaterial != null) {
				bestMaterial = doubleSizeFontMaterial;
				overriden = true;
			}

			// With no override and a static font, a name ending in '+' and digits states its size.
			// Scanning back over the digits, "Body+12" becomes "Body+24", loaded from
			// Resources/Fonts. The scan stops at the first non-digit, and a '+' as the last
			// character yields nothing.
			if(!overriden && newFontSize == 0) {
				string fontName = bestFont.name;
				for(int i = fontName.Length - 1; i > 0; i--) {
					char c = fontName[i];
					if(c == '+') {
						if(i < fontName.Length - 1) {
							int doubleFontSize = 0;
							for(int j = i + 1; j < fontName.Length; j++) {
								doubleFontSize *= 10;
								doubleFontSize += fontName[j] - '0';
							}
							doubleFontSize *= 2;
							string doubleFontSizeName = fontName.Substring(0, i + 1) + doubleFontSize.ToString();
							FontData data;
							if(!_fontCache.TryGetValue(doubleFontSizeName, out data)) {
								_fontCache[doubleFontSizeName] = data = new FontData { font = (Font)Resources.Load("Fonts/" + doubleFontSizeName) };
								if(data.font != null)
									PPGraphicsCore.current.CorrectMaterialTextureOffset(data.font.material, "_MainTex");
							}
							if(data.font != null) {
								bestFont = data.font;
								bestMaterial = data.font.material;
							}
							else
								Debug.LogWarning(this.name + ": font " + doubleFontSizeName + " is missing!");
						}
						break;
					}
					else if(!char.IsDigit(c))
						break;
				}
			}
		}
		// A font whose name ends in '+' picks a font named with the requested size; "Body+" at
		// size 12 on retina loads "Body+24". On success the TextMesh size is reset to 0, so the
		// loaded font's own size applies.
		if(newFontSize > 0) {
			string fontName = bestFont.name;
			if(fontName.EndsWith("+")) {
				string sizedFontName = fontName + newFontSize.ToString();
				FontData data;
				if(!_fontCache.TryGetValue(sizedFontName, out data)) {
					_fontCache[sizedFontName] = data = new FontData { font = (Font)Resources.Load("Fonts/" + sizedFontName) };
					if(data.font != null)
						PPGraphicsCore.current.CorrectMaterialTextureOffset(data.font.material, "_MainTex");
				}
				if(data.font != null) {
					newFontSize = 0;
					bestFont = data.font;
					bestMaterial = data.font.material;
					textMesh.fontStyle = FontStyle.Normal;
				}
				else
					Debug.LogWarning(this.name + ": font " + sizedFontName + " is missing!");
			}
		}
		// Applies only when the font's own material would be used. A copy of baseMaterial carrying
		// the font's texture, offset and scale is shared by all instances with the same font name
		// and baseMaterial, and counted per user.
		if(baseMaterial && bestMaterial == bestFont.material) {
			FontData fd;
			if(!_fontCache.TryGetValue(bestFont.name, out fd))
				_fontCache[bestFont.name] = fd = new FontData { font = bestFont, customMaterials = new Dictionary<int, MaterialData>(1) };
			int id = baseMaterial.GetInstanceID();
			MaterialData m = null;

			// FontData is a struct, so after the dictionary is added the copy is written back to
			// the cache.
			if(fd.customMaterials == null) {
				fd.customMaterials = new Dictionary<int, MaterialData>(1);
				_fontCache[bestFont.name] = fd;
			}

			if(!fd.customMaterials.TryGetValue(id, out m))
				fd.customMaterials[id] = m = new MaterialData();
			if(m.material == null) {
				m.material = new Material(baseMaterial);
				m.material.mainTexture = fd.font.material.mainTexture;
				m.material.mainTextureOffset = fd.font.material.mainTextureOffset;
				m.material.mainTextureScale = fd.font.material.mainTextureScale;
			}
			m.refCount++;
			_specialMaterialData = m;

			bestMaterial = m.material;
		}

		if(textMesh.fontSize != newFontSize)
			textMesh.fontSize = newFontSize;
		if(_renderer.sharedMaterial != bestMaterial)
			_renderer.sharedMaterial = bestMaterial;
		if(textMesh.font != bestFont)
			textMesh.font = bestFont;
		
		// The first OnTextChanged may swap in a fallback font. The opacity pass is forced when
		// tags exist, so the normalized text reaches the TextMesh.
		OnTextChanged(textMesh.text);
		RecalculateOpacity(richTextOpacity && _alphaPositions != null && _alphaPositions.Count > 0);
		_started = true;
	}

	void OnDestroy()
	{
		if(_specialMaterialData != null) {
			_specialMaterialData.refCount--;
			// The shared copy is destroyed when its last user goes.
			if(_specialMaterialData.refCount <= 0 && _specialMaterialData.material) {
				DestroyImmediate(_specialMaterialData.material);
				_specialMaterialData.material = null;
			}
		}
		if(opacityController != null)
			opacityController.Unregister(this);
	}

	bool AssignRichOpacityText(string value)
	{
		// Returns true only when the text changed and has color tags, and the caller must then run
		// a forced opacity pass to show it. Text without tags goes straight to the TextMesh.
		if(_alphaText == value)
			return false;
		_alphaText = value;
		int posCount = 0;

		if(value != null) {
			for(int i = value.IndexOf("<color=#", 0); i >= 0; i = value.IndexOf("<color=#", i + "<color=#".Length))
				posCount++;
		}

		if(_alphaTextBuilder != null)
			_alphaTextBuilder.Length = 0;
		if(_alphaPositions != null)
			_alphaPositions.Clear();

		if(posCount == 0) {
			textMesh.text = value;
			OnTextChanged(value);
			return false;
		}

		// The largest growth is a 3-digit tag gaining 5 characters, so this capacity avoids
		// reallocation.
		int builderCapacity = value.Length + posCount * 5;
		if(_alphaTextBuilder == null)
			_alphaTextBuilder = new StringBuilder(builderCapacity);
		else
			if(_alphaTextBuilder.Capacity < builderCapacity)
				_alphaTextBuilder.Capacity = builderCapacity;

		if(_alphaPositions == null)
			_alphaPositions = new List<AlphaPosition>(posCount);
		else
			if(_alphaPositions.Capacity < posCount)
				_alphaPositions.Capacity = posCount;

		// Each tag is rewritten to 8 hex digits: "#f00" becomes "#ff0000ff", "#f008" becomes
		// "#ff000088", 6 digits gain "ff" and 8 stay as they are. Other lengths are copied
		// unchanged and not tracked. An unclosed tag ends the loop, and the rest is appended as
		// is.
		int startIndex = 0;
		while(startIndex < value.Length) {
			int index = value.IndexOf("<color=#", startIndex);
			if(index < 0)
				break;
			int startColorIndex = index + "<color=#".Length;
			int endIndex = value.IndexOf('>', startColorIndex);
			if(endIndex < 0)
				break;
			int colorLength = endIndex - startColorIndex;
			if(colorLength == 3) {
				_alphaTextBuilder.Append(value, startIndex, startColorIndex - startIndex);
				_alphaTextBuilder.Append(value[startColorIndex]);
				_alphaTextBuilder.Append(value[startColorIndex]);
				_alphaTextBuilder.Append(value[startColorIndex + 1]);
				_alphaTextBuilder.Append(value[startColorIndex + 1]);
				_alphaTextBuilder.Append(value[startColorIndex + 2]);
				_alphaTextBuilder.Append(value[startColorIndex + 2]);
				_alphaTextBuilder.Append("ff>");
			}
			else if(colorLength == 4) {
				_alphaTextBuilder.Append(value, startIndex, startColorIndex - startIndex);
				_alphaTextBuilder.Append(value[startColorIndex]);
				_alphaTextBuilder.Append(value[startColorIndex]);
				_alphaTextBuilder.Append(value[startColorIndex + 1]);
				_alphaTextBuilder.Append(value[startColorIndex + 1]);
				_alphaTextBuilder.Append(value[startColorIndex + 2]);
				_alphaTextBuilder.Append(value[startColorIndex + 2]);
				_alphaTextBuilder.Append(value[startColorIndex + 3]);
				_alphaTextBuilder.Append(value[startColorIndex + 3]);
				_alphaTextBuilder.Append('>');
			}
			else if(colorLength == 6) {
				_alphaTextBuilder.Append(value, startIndex, endIndex - startIndex);
				_alphaTextBuilder.Append("ff>");
			}
			else if(colorLength == 8) {
				_alphaTextBuilder.Append(value, startIndex, endIndex - startIndex + 1);
			}
			else {
				_alphaTextBuilder.Append(value, startIndex, endIndex - startIndex + 1);
				startIndex = endIndex + 1;
				continue;
			}
			// The alpha digits are the two characters before '>'. For "ff>" the stored alpha is 1,
			// and for "80" it is 128/255.
			int alphaIndex = _alphaTextBuilder.Length - 3;
			int alpha = CharToNum(_alphaTextBuilder[alphaIndex]) * 16 + CharToNum(_alphaTextBuilder[alphaIndex + 1]);
			_alphaPositions.Add(new AlphaPosition { index = alphaIndex, originalAlpha = alpha == 0 ? 0.0f : alpha == 255 ? 1.0f : alpha / 255.0f });
			startIndex = endIndex + 1;
		}

		if(startIndex < value.Length)
			_alphaTextBuilder.Append(value, startIndex, value.Length - startIndex);

		return true;
	}

	static int CharToNum(char c)
	{
		// Digits and 'a'..'f' map to 0..15. Characters below '0' give 0, those between '9' and 'a'
		// give 10, and those past 'f' give 15.
		if(c < '0')
			return 0;
		if(c <= '9')
			return c - '0';
		if(c < 'a')
			return 10;
		if(c <= 'f')
			return c - 'a' + 10;
		return 15;
	}
		
	static char NumToChar(int num)
	{
		// Inverse of CharToNum for 0..15, with values outside that range clamped to '0' or 'f'.
		if(num < 0)
			return '0';
		if(num < 10)
			return (char)('0' + num);
		if(num < 16)
			return (char)('a' + num - 10);
		return 'f';
	}

	private void RecalculateOpacity(bool forceText)
	{
		// The renderer is null before Start, so only the TextMesh alpha is updated then.
		_effectiveOpacity = PPUtilities.Mul01(_parentOpacity, opacity);
		if(_renderer)
			_renderer.enabled = _effectiveOpacity != 0.0f;
		if(!textMesh)
			return;
		Color c = textMesh.color;
		c.a = _effectiveOpacity;
		textMesh.color = c;
		if(richTextOpacity && _alphaPositions != null && _alphaPositions.Count > 0) {
			bool changed = false;
			// Each tag's alpha becomes its original alpha times the effective opacity, written
			// back as two lowercase hex digits; 200 gives 'c' and '8'.
			for(int i = 0; i < _alphaPositions.Count; i++) {
				AlphaPosition pos = _alphaPositions[i];
				float newAlpha = PPUtilities.Mul01(_effectiveOpacity, pos.originalAlpha);
				int newAlphaInt = PPUtilities.LerpIntStrict(0, 255, newAlpha);
				char newChar = NumToChar(newAlphaInt / 16);
				if(_alphaTextBuilder[pos.index] != newChar) {
					_alphaTextBuilder[pos.index] = newChar;
					changed = true;
				}
				newChar = NumToChar(newAlphaInt % 16);
				if(_alphaTextBuilder[pos.index + 1] != newChar) {
					_alphaTextBuilder[pos.index + 1] = newChar;
					changed = true;
				}
			}
			// The TextMesh text is reassigned only when a digit changed or the caller forces it.
			if(changed || forceText) {
				string s = _alphaTextBuilder.ToString();
				textMesh.text = s;
				OnTextChanged(s);
			}
		}
	}

	/// <summary>
	/// Fires onTextChanged on every change, then, once per component, looks for a letter or digit
	/// the current font lacks.
	/// </summary>
	private void OnTextChanged(string value)
	{
		if(value == null)
			value = string.Empty;

		onTextChanged.Fire(this);

		if(_fallback || !_textMesh || !_textMesh.font)
			return;

		Font fallbackFont = Localization.GetLocaleFallbackFont(Localization.currentLocale);
		if(!fallbackFont)
			return;

		bool found = false;
		if(!_textMesh.richText) {
			for(int i = 0; i < value.Length; i++)
				if(char.IsLetterOrDigit(value, i) && !_textMesh.font.HasCharacter(value[i])) {
					found = true;
					break;
				}
		}
		else {
			// Characters from '<' through '>' are tag markup and are not checked.
			bool inTag = false;
			for(int i = 0; i < value.Length; i++) {
				if(!inTag && value[i] == '<') {
					inTag = true;
					continue;
				}
				if(inTag) {
					if(value[i] == '>')
						inTag = false;
					continue;
				}
				if(char.IsLetterOrDigit(value, i) && !_textMesh.font.HasCharacter(value[i])) {
					found = true;
					break;
				}
			}
		}

		// Switches to the locale fallback font and its material. A zero size first takes the
		// original font's size before the locale adjustment, the transform moves up 4 local units,
		// and line spacing becomes at least 1. _fallback stops all of this, the move included,
		// from happening twice.
		if(found) {
			Renderer r = _renderer ? _renderer : GetComponent<Renderer>();
			Font originalFont = _textMesh.font;
			_textMesh.font = fallbackFont;
			r.sharedMaterial = fallbackFont.material;
			if(_textMesh.fontSize == 0)
				_textMesh.fontSize = originalFont.fontSize;
			_textMesh.fontSize = Localization.CalculateLocaleFontSize(Localization.currentLocale, _textMesh.fontSize);
			_textMesh.transform.Translate(4.0f * Vector3.up, Space.Self);
			_textMesh.lineSpacing = Mathf.Max(_textMesh.lineSpacing, 1.0f);
			_fallback = true;
		}
	}

	void IPPOpacityControllable.ControllerOpacityChanged(float value)
	{
		// Before Start the value is only stored, and Start's opacity pass applies it.
		_parentOpacity = value;
		if(_started)
			RecalculateOpacity(false);
	}
	#endregion
}
