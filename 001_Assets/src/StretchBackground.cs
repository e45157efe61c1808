/*
 * Sizes a background at Start to cover the view on the chosen axes. It uses the screen's pixel
 * size and the first camera that renders this object's layer, each with a 4-unit margin.
 */
using UnityEngine;

public class StretchBackground : MonoBehaviour
{
    public PPBackground background;
    public bool stretchHorizontally = true;
    public bool stretchVertically = true;

    void Start()
    {
        if (!background || !stretchHorizontally && !stretchVertically)
            return;

        Vector2 size = new Vector2(
            stretchHorizontally ? Screen.width + 4 : background.size.x,
            stretchVertically ? Screen.height + 4 : background.size.y);

        int selfLayer = gameObject.layer;
        Camera[] allCams = Camera.allCameras;
        for (int i = 0; i < allCams.Length; ++i)
        {
            // Check for camera rendering our object
            if ((allCams[i].cullingMask & (1 << selfLayer)) == 0)
                continue;

            // For orthographicSize 5 and aspect 1.5, the camera spans 15 by 10 units, giving 19
            // and 14. The larger of this and the pixel-based size is kept.
            if (stretchHorizontally)
                size.x = Mathf.Max(size.x, 2 * allCams[i].orthographicSize * allCams[i].aspect + 4);
            if (stretchVertically)
                size.y = Mathf.Max(size.y, 2 * allCams[i].orthographicSize + 4);

            // Only the first camera whose culling mask includes the layer is considered.
            break;
        }

        background.backgroundSize = size;
    }
}
