/*
 * Lays out its children once. Awake records a snapshot, and the first LateUpdate after an Update
 * runs Layout with it and then disables the component.
 */
using UnityEngine;

public class PPAutoHorizontalLayout : PPHorizontalLayout
{
	public TextAlignment alignment = TextAlignment.Center;

	public float[] snapshot { get; set; }

	/// <summary>
	/// A snapshot passed in overrides the stored one, and any alignment other than Left or Right is
	/// centered.
	/// </summary>
	public void Layout(float[] snapshot = null)
	{
		switch (alignment)
		{
			case TextAlignment.Left:
			{
				LayoutLeft(snapshot ?? this.snapshot);
				break;
			}
			case TextAlignment.Right:
			{
				LayoutRight(snapshot ?? this.snapshot);
				break;
			}
			default:
			{
				LayoutCenter(snapshot ?? this.snapshot);
				break;
			}
		}
	}

	private bool _started;

	void Awake()
	{
		snapshot = Snapshot();
	}
	private void Update()
	{
		_started = true;
	}
	private void LateUpdate()
	{
		if (_started)
		{
			Layout();
			enabled = false;
		}
	}
}
