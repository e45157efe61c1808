using RalteNex;
using UnityEngine;

public interface IPPTextureEventListener {
    /// <summary>
    /// Receives the updated texture together with the handle it belongs to.
    /// </summary>
    void TextureUpdated(object handle, Texture texture);
}
