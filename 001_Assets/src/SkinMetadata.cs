using UnityEngine;

/// <summary>
/// How a skin's swf clips sit in a unit frame: an extra scale and an offset, kept in Resources/SkinMetadata/&lt;skin&gt;.
/// </summary>
public class SkinMetadata : ScriptableObject
{
    public float magicScale = 1f;
    public Vector2 offset;

    public static SkinMetadata Find(string name)
    {
        return Resources.Load<SkinMetadata>("SkinMetadata/" + name);
    }
}
