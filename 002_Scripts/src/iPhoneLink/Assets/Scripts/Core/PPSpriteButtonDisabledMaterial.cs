/*
 * Swaps the target's material while the button on the same GameObject is Disabled and restores the
 * original material on Normal. The original is captured once, in Awake or on the first Disabled
 * message, whichever comes first.
 */
using UnityEngine;

public class PPSpriteButtonDisabledMaterial : MonoBehaviour
{
	public PPSprite target;
    public Material material;
    private bool _normal;
    private Material _normalMaterial;
    private bool _normalMaterialShared;

    private void Awake()
    {
        if (!_normal)
        {
            _normalMaterial = target.baseMaterial;
            _normalMaterialShared = !target.baseMaterialInstance;
            _normal = true;
        }
    }

    private void OnButtonStateNormal()
    {
        // Before the capture there is nothing to restore, so Normal does nothing.
        if (!_normal) return;
        target.ChangeMaterial(_normalMaterial, _normalMaterialShared);
    }

    private void OnButtonStateDisabled()
    {
        if (!_normal)
        {
            _normalMaterial = target.baseMaterial;
            _normalMaterialShared = !target.baseMaterialInstance;
            _normal = true;
        }
        target.ChangeMaterial(material, true);
    }
}
