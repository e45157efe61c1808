/*
 * Lays out the children of this transform in a row by their horizontal bounds, and measures the
 * gaps in an existing row. A child's extent comes from its PPSprite area scaled by lossyScale, or
 * else from its Renderer bounds. Layout first packs the children left to right from the parent's
 * x, then moves the whole row by a share of its width chosen by the anchor.
 */
using UnityEngine;

public class PPHorizontalLayout : MonoBehaviour
{
    /// <summary>
    /// Returns the gap between each pair of neighbours, taken as the left edge of child i minus the
    /// right edge of child i−1; the result is null when there are fewer than two children.
    /// </summary>
    public float[] Snapshot()
    {
        var tr = transform;
        var count = tr.childCount;
        float[] result = null;
        if (count > 1)
        {
            result = new float[count - 1];
        }
        var x = 0f;
        for (var i = 0; i < count; ++i)
        {
            var child = tr.GetChild(i);
            var sprite = child.GetComponent<PPSprite>();
            Bounds b;
            if (sprite)
            {
                var r = sprite.GetSpriteArea();
                var s = child.lossyScale;
                b = new Bounds(child.position + (Vector3)(r.center), new Vector3(s.x * r.width, s.y * r.height, 0f));
            }
            else
            {
                b = child.GetComponent<Renderer>().bounds;
            }
            if (i > 0)
            {
                result[i - 1] = b.min.x - x;
            }

            x = b.max.x;
        }
        return result;
    }

    public void LayoutCenter(params float[] spaces)
    {
        Layout(spaces, -0.5f);
    }

    public void LayoutLeft(params float[] spaces)
    {
        Layout(spaces, 0f);
    }

    public void LayoutRight(params float[] spaces)
    {
        Layout(spaces, -1f);
    }
    
    /// <summary>
    /// anchor is the share of the total width moved left: 0 keeps the left edge at the parent's x,
    /// -0.5 centres the row and -1 makes it end there. Spaces are multiplied by lossyScale.x; extra
    /// entries are ignored, and missing ones leave children touching. Example: widths 2 and 3 with
    /// one space of 1 at scale 1 place the children at 0..2 and 3..6 with a total of 6, and
    /// centring moves them to -3..-1 and 0..3.
    /// </summary>
    private void Layout(float[] spaces, float anchor)
    {
        var tr = transform;
        var count = tr.childCount;
        float total = 0;
        var startx = tr.position.x;
        var gridX = (float)tr.lossyScale.x;
        var spacesLimit = spaces != null ? Mathf.Min(spaces.Length, count - 1) : 0;
        for (var i = 0; i < count; ++i)
        {
            var child = tr.GetChild(i);
            var sprite = child.GetComponent<PPSprite>();
            Bounds b;
            if (sprite)
            {
                var r = sprite.GetSpriteArea();
                var s = child.lossyScale;
                b = new Bounds(child.position + (Vector3)(r.center), new Vector3(s.x * r.width, s.y * r.height, 0f));
            }
            else
            {
                b = child.GetComponent<Renderer>().bounds;
            }
            total += b.size.x;
            var shift = child.position;
            shift.x += startx - b.min.x;
            // Snaps the position to multiples of the parent's world x scale. The step is skipped
            // when that scale is near zero, so no division by zero occurs.
            if (Mathf.Abs(gridX) > Mathf.Epsilon)
            {
                shift.x = gridX * Mathf.Round(shift.x / gridX);
            }
            child.position = shift;
            startx += b.size.x;
            if (i < spacesLimit)
            {
                var s = gridX * spaces[i];
                startx += s;
                total += s;
            }
        }
        startx = anchor * total;
        if (Mathf.Abs(gridX) > Mathf.Epsilon)
        {
            startx = gridX * Mathf.Round(startx / gridX);
        }
        for (var i = 0; i < count; ++i)
        {
            tr.GetChild(i).Translate(startx, 0, 0, Space.World);
        }
    }
}
