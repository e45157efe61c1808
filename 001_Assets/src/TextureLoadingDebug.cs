/*
 * Offers a texture-loading debug flag that always reads false and ignores writes, and a click
 * handler with no body.
 */
using UnityEngine;
using Debug = PPDebug;

public class TextureLoadingDebug : MonoBehaviour
{
    public UnityEngine.UI.Text text;

    public bool debugTexureLoading
    {
        get { return false; }
        set {  }
    }

    public void OnTexturesClick()
    {
    }
}
