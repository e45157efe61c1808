using UnityEngine;

/// <summary>
/// A scene's script: a behaviour whose coroutines the scene's events start by name.
/// </summary>
public class Script : MonoBehaviour
{
}
