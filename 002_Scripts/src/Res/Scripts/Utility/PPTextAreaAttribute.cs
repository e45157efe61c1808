/*
 * Marker PropertyAttribute with no data of its own.
 */
using UnityEngine;

public class PPTextAreaAttribute : PropertyAttribute
{
}
