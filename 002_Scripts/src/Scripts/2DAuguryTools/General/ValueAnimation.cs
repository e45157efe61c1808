/*
 * Moves a float linearly from StartValue to StopValue over Duration seconds of a TimeController's
 * time, and reports each step through ValueCallback. Start picks the controller: the one assigned,
 * else the one on a TimeControlledBehaviour of the same object, else TimeManager's default. Once
 * the elapsed time reaches Duration, the value snaps to StopValue, both callbacks fire and are
 * cleared, and the component destroys itself.
 */
using RalteNex;
using System;
using UnityEngine;

public class ValueAnimation : MonoBehaviour
{
    public float Duration = 1f;
    public float CurrentValue { get; private set; }

    public float StartValue;
    public float StopValue;

    public TimeController Time;


    private float vector;

    private float timeElapsed;

    public Action<ValueAnimation> ValueCallback;

    public Action<ValueAnimation> FinalCallback;

    private void Start()
    {
        // The rate per second: Start 0, Stop 10 and Duration 2 give 5, so after 0.5 s CurrentValue
        // is 2.5.
        vector = (StopValue - StartValue) / Duration;
        CurrentValue = StartValue;
        if(ValueCallback != null)
        {
            ValueCallback(this);
        }

        if(Time == null)
        {
            var controledBehaviour = GetComponent<TimeControlledBehaviour>();
            if(controledBehaviour != null)
            {
                Time = controledBehaviour.time;
            }
        }

        if(Time == null)
        {
            Time = TimeManager.current.DefaultController;
        }
    }

    private void Update()
    {
        if(Time.IsPaused)
            return;

        timeElapsed += Time.dt;
        if(timeElapsed >= Duration)
        {
            CurrentValue = StopValue;
            if(ValueCallback != null)
            {
                ValueCallback(this);
            }
            if(FinalCallback != null)
            {
                FinalCallback(this);
            }

            ValueCallback = null;
            FinalCallback = null;

            GameObject.Destroy(this);
        }
        else
        {
            CurrentValue = StartValue + timeElapsed * vector;
            if(ValueCallback != null)
            {
                ValueCallback(this);
            }
        }
    }
}
