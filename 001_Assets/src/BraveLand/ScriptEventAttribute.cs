/*
 * Empty PropertyAttribute subclass with no members or data of its own.
 */
using UnityEngine;

public class ScriptEventAttribute : PropertyAttribute
{
}
