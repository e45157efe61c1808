/*
 * Throws the object along a gravity-bent arc from its start velocity, fading it over time and
 * destroying it once time elapses.
 */
using UnityEngine;

public class FlyOut : MonoBehaviour
{
	public Vector3 velocity = new Vector3(60f, 160f, 0f);

	public float gravity = 400f;

	public float time = 0.8f;

	public PPOpacityController opacityController;

	private Vector3 _velocity;

	private float _elapsed;

	private void Start()
	{
		_velocity = velocity;
	}

	private void Update()
	{
		float dt = Time.deltaTime;
		_elapsed += dt;
		// Gravity lowers vertical speed before each move.
		_velocity.y -= gravity * dt;
		transform.position += _velocity * dt;
		if (opacityController)
		{
			opacityController.opacity = 1f - Mathf.Clamp01(_elapsed / Mathf.Max(time, 0.01f));
		}
		if (_elapsed >= time)
		{
			Destroy(gameObject);
		}
	}
}
