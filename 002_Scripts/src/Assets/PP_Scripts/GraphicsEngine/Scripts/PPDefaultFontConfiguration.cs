/*
 * Asset holding default font settings: name, size, line spacing and style.
 */
using UnityEngine;

public class PPDefaultFontConfiguration : ScriptableObject
{
    public string fontName = "Helvetica";
    public int fontSize = 22;
    public float lineSpacing = 1.3f;
    public FontStyle fontStyle = FontStyle.Bold;
}
