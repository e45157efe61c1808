/*
 * Orbits the object around its start point on an ellipse, with z following the sine for depth;
 * phase offsets the start as a fraction of period, and onPopup uses local coordinates.
 */
using UnityEngine;

public class MoveElliptic : MonoBehaviour
{
	public Vector2 radius = new Vector2(20f, 6f);

	public float period = 1f;

	public float phase;

	public float depth = 1f;

	public bool onPopup;

	private Vector3 _center;

	private float _time;

	private void Start()
	{
		_center = onPopup ? transform.localPosition : transform.position;
		_time = phase * period;
	}

	private void Update()
	{
		_time += Time.deltaTime;
		float angle = 2f * Mathf.PI * _time / Mathf.Max(period, 0.01f);
		Vector3 p = _center;
		p.x += Mathf.Cos(angle) * radius.x;
		p.y += Mathf.Sin(angle) * radius.y;
		p.z += Mathf.Sin(angle) * depth;
		if (onPopup)
		{
			transform.localPosition = p;
		}
		else
		{
			transform.position = p;
		}
	}
}
