/*
 * Extension helpers that add a new ValueAnimation component to the caller's GameObject, fill in
 * its start value, stop value, duration and callbacks, and return it. Each call adds another
 * component, so several animations on one object coexist. The two differ only in timing: Animate
 * keeps the component's own Time unless a controller is passed, while AnimateTime falls back to
 * the behaviour's time field.
 */
using System;
using UnityEngine;

public static class ComponentExtensions
{
  public static ValueAnimation Animate(this MonoBehaviour script, float startValue, float stopValue, float duration, Action<ValueAnimation> valueCallback, Action<ValueAnimation> finalCallback = null, TimeController time = null)
  {
    ValueAnimation valueAnimation = (ValueAnimation) script.gameObject.AddComponent<ValueAnimation>();
    if (time != null)
      valueAnimation.Time = time;
    valueAnimation.StartValue = startValue;
    valueAnimation.StopValue = stopValue;
    valueAnimation.Duration = duration;
    valueAnimation.ValueCallback = valueCallback;
    valueAnimation.FinalCallback = finalCallback;
    return valueAnimation;
  }

  public static ValueAnimation AnimateTime(this TimeControlledBehaviour script, float startValue, float stopValue, float duration, Action<ValueAnimation> valueCallback, Action<ValueAnimation> finalCallback = null, TimeController time = null)
  {
    ValueAnimation valueAnimation = (ValueAnimation) script.gameObject.AddComponent<ValueAnimation>();
    valueAnimation.Time = time ?? script.time;
    valueAnimation.StartValue = startValue;
    valueAnimation.StopValue = stopValue;
    valueAnimation.Duration = duration;
    valueAnimation.ValueCallback = valueCallback;
    valueAnimation.FinalCallback = finalCallback;
    return valueAnimation;
  }
}
