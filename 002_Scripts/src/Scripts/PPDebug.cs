/*
 * Collects debug text labels in _labels on one PPDebug instance and draws them in every OnGUI
 * pass. A label sits at a fixed world point or follows a Transform, and repeated AppendLabel calls
 * for one Transform stack lines under the same label. Labels stay until ClearLabels empties the
 * list, so labels added each frame pile up unless cleared. DrawBox draws an XY-plane rectangle
 * with Debug.DrawLine.
 */
using System.Collections.Generic;
using UnityEngine;

public class PPDebug : AutoSingletonBehaviour<PPDebug>
{
	/// <summary>
	/// Holds one line's text and color; size stays null until OnGUI measures it and caches it.
	/// </summary>
	private struct Content
	{
		public GUIContent content;
		public Color color;
		public Vector2? size;
	}

	private struct Label
	{
		public Vector3 position;

		public Transform transform;

		public List<Content> content;
	}

	public static void DrawBox(Vector3 center, float width, float height, Color color)
	{
		Vector3 p1 = new Vector3(center.x - width * 0.5f, center.y - height * 0.5f, center.z);
		Vector3 p2 = new Vector3(center.x + width * 0.5f, center.y - height * 0.5f, center.z);
		Vector3 p3 = new Vector3(center.x + width * 0.5f, center.y + height * 0.5f, center.z);
		Vector3 p4 = new Vector3(center.x - width * 0.5f, center.y + height * 0.5f, center.z);
		Debug.DrawLine(p1, p2, color);
		Debug.DrawLine(p2, p3, color);
		Debug.DrawLine(p3, p4, color);
		Debug.DrawLine(p4, p1, color);
	}

	public static void ClearLabels()
	{
		if (current._labels == null)
		{
			return;
		}
		current._labels.Clear();
	}

	public static void DrawLabel(string text, Vector3 position, Color color = new Color())
	{
		// The default new Color() equals Color.clear, so an omitted color, or an explicit clear
		// one, becomes white.
		if (color == Color.clear)
		{
			color = Color.white;
		}
		var pp = current;
		if (pp._labels == null)
		{
			pp._labels = new List<Label>();
		}
		pp._labels.Add(new Label()
		{
			position = position,
			content = new List<Content>{new Content(){content = new GUIContent(text), color = color}}
		});
	}

	public static void AppendLabel(string text, Transform transform, Color color = new Color())
	{
		if (transform == null)
		{
			return;
		}
		if (color == Color.clear)
		{
			color = Color.white;
		}
		var pp = current;
		if (pp._labels == null)
		{
			pp._labels = new List<Label>();
		}
		var index = pp._labels.FindIndex(x => x.transform == transform);
		if (index >= 0)
		{
			// Label is a struct copied out by the indexer, but content is a List reference, so the
			// added line reaches the stored label.
			pp._labels[index].content.Add(new Content(){content = new GUIContent(text), color = color});
		}
		else
		{
			pp._labels.Add(new Label()
			{
				transform = transform,
				content = new List<Content>{new Content(){content = new GUIContent(text), color = color}}
			});
		}
	}

	protected override void DoAwake()
	{
		// This 1x1 black texture backs _style, which OnGUI paints behind each line as a dark box.
		_bg = new Texture2D(1, 1);
		_bg.SetPixel(0, 0, Color.black);
		_bg.wrapMode = TextureWrapMode.Repeat;
		_bg.Apply();
		_style = new GUIStyle();
		_style.normal.background = _bg;
	}

	private void OnGUI()
	{
		var labelStyle = GUI.skin.label;
		labelStyle.alignment = TextAnchor.MiddleCenter;
		labelStyle.fontSize = 10;
		// The GUI camera is searched only while unset, taking the first camera with a GUILayer;
		// without one nothing is drawn.
		if (_guiCamera == null)
		{
			var cs = Camera.allCameras;
			foreach (var c in cs)
			{
				if (c.GetComponent<GUILayer>() != null)
				{
					_guiCamera = c;
					break;
				}
			}
		}
		if (_guiCamera == null)
		{
			return;
		}
		if (_labels == null)
		{
			return;
		}
		foreach (var x in _labels)
		{
			var contentHeight = 0f;
			for (int i = 0; i < x.content.Count; ++i)
			{
				var content = x.content[i];
				if (content.size == null)
				{
					// content is a copy, so it is written back to keep the cached size.
					content.size = labelStyle.CalcSize(content.content);
					x.content[i] = content;
				}
				contentHeight += content.size.Value.y;
			}
			Vector3 v;
			if (x.transform != null)
			{
				var layer = x.transform.gameObject.layer;
				Camera camera = null;
				foreach (var c in Camera.allCameras)
				{
					// Uses the first camera whose culling mask has the Transform's layer bit
					// (layer 8 tests 256); with none, the label is skipped.
					if ((c.cullingMask & (1 << layer)) > 0)
					{
						camera = c;
						break;
					}
				}
				if (camera == null)
				{
					continue;
				}
				v = camera.WorldToScreenPoint(x.transform.position);
			}
			else
			{
				v = _guiCamera.WorldToScreenPoint(x.position);
			}
			// Screen points count y from the bottom and GUI rects from the top, hence the flip.
			v.y = Screen.height - v.y;

			// Centers the stack on the point: two 12-pixel lines give top = y - 12.
			var top = v.y - contentHeight * 0.5f;
			foreach (var content in x.content)
			{
				var size = content.size.Value;
				GUI.contentColor = content.color;
				GUI.Label(new Rect(v.x - size.x * 0.5f, top, size.x, size.y), string.Empty, _style);
				GUI.Label(new Rect(v.x - size.x * 0.5f, top, size.x, size.y), content.content);
				top += size.y;
			}
		}
	}

	private List<Label> _labels;
	private Camera _guiCamera;
	private Texture2D _bg;
	private GUIStyle _style;
}
