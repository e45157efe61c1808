using UnityEngine;

/// <summary>
/// Marks a string field that names a coroutine of a Script, started when the event comes.
/// </summary>
public class ScriptEventAttribute : PropertyAttribute
{
}
