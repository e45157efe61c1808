/*
 * Sets the controller's opacity on the button's Normal and Disabled messages; disabledOpacity
 * defaults to 0, which is fully transparent.
 */
using UnityEngine;

public class PPSpriteButtonDisabledOpacity : MonoBehaviour
{
    public PPOpacityController opacityController;
    [Range(0, 1)]
    public float disabledOpacity;
    [Range(0, 1)]
    public float enabledOpacity = 1;

    private void OnButtonStateNormal()
    {
        opacityController.opacity = enabledOpacity;
    }

    private void OnButtonStateDisabled()
    {
        opacityController.opacity = disabledOpacity;
    }
}
