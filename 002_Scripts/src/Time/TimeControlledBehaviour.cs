/*
 * Looks up its time controller from TimeManager by timeGroup on first use and caches it; setting a
 * value replaces the cached one.
 */
using UnityEngine;

public class TimeControlledBehaviour : MonoBehaviour
{
    public TimeGroupEnum timeGroup = TimeGroupEnum.Game;

    [System.NonSerialized]
    private TimeController _time;

    public TimeController time
    {
        get { return _time ?? (_time = TimeManager.current.GetController((int)timeGroup)); }
        set { _time = value; }
    }
}
