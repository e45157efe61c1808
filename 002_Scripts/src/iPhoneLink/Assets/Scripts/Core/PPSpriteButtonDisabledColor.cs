/*
 * Recolours the optional sprite and text mesh when the button on the same GameObject sends its
 * Normal or Disabled state message; other states leave the colour as it is.
 */
using UnityEngine;

public class PPSpriteButtonDisabledColor : MonoBehaviour
{
	public PPSprite sprite;
    public PPTextMesh textMesh;
    
    public Color disabledColor = Color.white;
    public Color normalColor = Color.white;

    private void OnButtonStateNormal()
    {
        if (sprite)
        {
            sprite.color = normalColor;
        }
        if (textMesh)
        {
            textMesh.color = normalColor;
        }
    }

    private void OnButtonStateDisabled()
    {
        if (sprite)
        {
            sprite.color = disabledColor;
        }
        if (textMesh)
        {
            textMesh.color = disabledColor;
        }
    }
}
