/*
 * Sets opacity on the Normal and Hover messages. normalOpacity defaults to 0, so Normal makes the
 * target transparent unless it is set.
 */
using UnityEngine;

public class PPSpriteButtonHoverOpacity : MonoBehaviour
{
    public PPOpacityController opacityController;
    [Range(0, 1)]
    public float normalOpacity;
    [Range(0, 1)]
    public float hoverOpacity = 1f;

    private void OnButtonStateNormal()
    {
        opacityController.opacity = normalOpacity;
    }

    private void OnButtonStateHover()
    {
        opacityController.opacity = hoverOpacity;
    }
}
