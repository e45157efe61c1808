/*
 * Declares the callback through which an opacity controller pushes its value to registered
 * objects.
 */
using UnityEngine;
using RalteNex;

public interface IPPOpacityControllable {

    void ControllerOpacityChanged(float value);
}
