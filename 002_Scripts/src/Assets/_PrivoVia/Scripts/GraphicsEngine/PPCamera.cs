/*
 * Holds orthographic size and width limits for a camera and hands itself to
 * PPGraphicsCore.ConfigureCamera on Start; configured is a runtime flag that is not saved.
 */
using UnityEngine;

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
