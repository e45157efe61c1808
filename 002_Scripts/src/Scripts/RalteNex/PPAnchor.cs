/*
 * Moves the object once so it stays anchored when the camera's visible area differs from the size
 * stored in PPGraphicsCore. Apply finds the first camera that renders the object's layer and
 * compares its half-extents with the original ones. It then shifts the position by the difference
 * for edge anchors, or proportionally for center anchors.
 */
using UnityEngine;

public class PPAnchor : MonoBehaviour
{
	public PPAnchorHorizontal horizontal;
	public PPAnchorVertical vertical;
	public bool applyOnStart;

	private bool _applied;

	/// <summary>
	/// applyOnStart moves Apply from Awake to Start, and the _applied flag keeps it to a single run
	/// either way.
	/// </summary>
	private void Awake()
	{
		if (!applyOnStart)
			Apply();
	}
	private void Start()
	{
		if (applyOnStart)
			Apply();
	}

	public void Apply()
	{
		if (_applied) return;
		_applied = true;

		var core = AutoSingletonBehaviour<PPGraphicsCore>.current;
		Camera camera = null;
		foreach (var c in Camera.allCameras)
		{
			// Skips any camera whose culling mask excludes this object's layer; if no camera is
			// left, the object stays where it is.
			if ((c.cullingMask & 1 << gameObject.layer) == 0) continue;
			camera = c;
			break;
		}
		if (camera == null)
			return;

		var deltaX = 0f;
		var deltaY = 0f;

		Transform transform = null;
		Vector3 position = Vector3.zero;

		if (horizontal != PPAnchorHorizontal.None)
		{
			// A half-width is orthographic size times aspect. A Left anchor moves toward negative
			// x by the growth, and a Right anchor toward positive x.
			float originalX = core.originalCameraSize * core.originalAspect;
			float currentX = camera.orthographicSize * camera.aspect;
			if (!Mathf.Approximately(originalX, currentX))
			{
				if (horizontal == PPAnchorHorizontal.Left)
					deltaX = -(currentX - originalX);
				else if (horizontal == PPAnchorHorizontal.Right)
					deltaX = +(currentX - originalX);
				else if (horizontal == PPAnchorHorizontal.Center)
				{
					transform = this.transform;
					position = transform.position;
					// Center scales the offset. With originalX 5, currentX 6 and x 2, deltaX is
					// 0.4, so x becomes 2.4.
					deltaX = position.x * (currentX / originalX - 1);
				}
			}
			// This mode uses only the orthographic size ratio and is checked even when the widths
			// match.
			if (horizontal == PPAnchorHorizontal.CenterAsOrthographicSize)
			{
				if (!Mathf.Approximately(core.originalCameraSize, camera.orthographicSize))
				{
					transform = this.transform;
					position = transform.position;
					deltaX = position.x * (camera.orthographicSize / core.originalCameraSize - 1);
				}
			}
		}

		if (vertical != PPAnchorVertical.None)
		{
			var originalY = core.originalCameraSize;
			var currentY = camera.orthographicSize;
			if (!Mathf.Approximately(originalY, currentY))
			{
				if (vertical == PPAnchorVertical.Top)
					deltaY = +(currentY - originalY);
				else if (vertical == PPAnchorVertical.Bottom)
					deltaY = -(currentY - originalY);
				else if (vertical == PPAnchorVertical.Center)
				{
					transform = this.transform;
					position = transform.position;
					deltaY = position.y * (currentY / originalY - 1);
				}
			}
		}

		if (deltaX != 0 || deltaY != 0)
		{
			if (transform == null)
			{
				transform = this.transform;
				position = transform.position;
			}
			position.x += deltaX;
			position.y += deltaY;
			transform.position = position;
		}
	}
}
