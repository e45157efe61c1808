using UnityEngine;

/// <summary>
/// Limits for fitting a camera to the screen; the graphics core configures the camera once.
/// </summary>
[AddComponentMenu("PP Graphics/Camera")]
[RequireComponent(typeof(Camera))]
public class PPCamera : MonoBehaviour
{
    public bool retainOrthographicSize;
    public float minOrthographicSize;
    public float maxOrthographicSize;
    public float minOrthographicWidth;
    public float maxOrthographicWidth;

    [System.NonSerialized]
    public bool configured;

    private void Start()
    {
        PPGraphicsCore.current.ConfigureCamera(this, null);
    }
}
