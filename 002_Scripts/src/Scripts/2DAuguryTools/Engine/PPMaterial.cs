/*
 * Declares the hook through which a factory takes back a PPMaterial it handed out.
 */
using UnityEngine;

public interface IPPMaterialFactory {
    void FreeMaterial(PPMaterial material);
}
