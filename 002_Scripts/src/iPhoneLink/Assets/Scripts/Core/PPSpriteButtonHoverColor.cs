/*
 * Recolours the optional sprite and text mesh on the button's Normal and Hover messages; either
 * target may be left unset.
 */
using UnityEngine;

public class PPSpriteButtonHoverColor : MonoBehaviour
{
	public PPSprite sprite;
    public PPTextMesh textMesh;
    
    public Color hoverColor = Color.white;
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

    private void OnButtonStateHover()
    {
        if (sprite)
        {
            sprite.color = hoverColor;
        }
        if (textMesh)
        {
            textMesh.color = hoverColor;
        }
    }
}
