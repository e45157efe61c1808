/*
 * Recolours the optional sprite and text mesh on the button's Normal and Pressed messages; either
 * target may be left unset.
 */
using UnityEngine;

public class PPSpriteButtonTapColor : MonoBehaviour
{
	public PPSprite sprite;
    public PPTextMesh textMesh;
    
    public Color pressedColor = Color.white;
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

    private void OnButtonStatePressed()
    {
        if (sprite)
        {
            sprite.color = pressedColor;
        }
        if (textMesh)
        {
            textMesh.color = pressedColor;
        }
    }
}
