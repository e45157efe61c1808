using UnityEngine;

/// <summary>
/// Spirte atlas storage - resource or file
/// </summary>
public enum PPSpriteAtlasStorageFormat {
    /// <summary>
    /// Resource is the zero value, so unset fields read as Resource.
    /// </summary>
    Resource,
    StreamingAsset,
    ResourceCompressedAlphaSplit
}
