/*
 * Declares a readable and writable opacity value; PPBackground clamps values it receives to 0..1.
 */
using UnityEngine;

public interface IPPOpaque {
    float opacity { get; set; }
}
