/*
 * Creates a GameObject that survives scene loads and, every Update, passes unscaled frame time to
 * any onStep subscribers, so Time.timeScale is ignored.
 */
using System;
using UnityEngine;

namespace RalteNex.Fibers
{
  public class FiberHost : MonoBehaviour
  {
    public Action<float> onStep;

    public static FiberHost Create(string name)
    {
      var go = new GameObject(name);
      DontDestroyOnLoad(go);
      return go.AddComponent<FiberHost>();
    }

    private void Update()
    {
      if (onStep != null)
        onStep(Time.unscaledDeltaTime);
    }
  }
}
