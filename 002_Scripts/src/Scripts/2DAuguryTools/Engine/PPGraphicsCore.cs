/*
 * Declares a callback that receives the PPGraphicsCore once it has been configured.
 */
using RalteNex;
using UnityEngine;

public interface IPPGraphicsCoreConfigurable {
    void OnCoreConfigured(PPGraphicsCore core);
}
