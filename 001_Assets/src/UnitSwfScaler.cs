/*
 * Fits a Flash-clip mesh inside the bounds rectangle by setting a uniform local scale of at most 1
 * and shifting its position. Each pass first undoes the previous scale and offset, so passes do
 * not accumulate. After a completed pass the component disables itself, and the clip's change
 * event re-enables it so Update rescales once. Per-skin metadata, found from the clip name, can
 * multiply the scale or supply a fixed offset.
 */
using FTRuntime;
using UnityEngine;

public class UnitSwfScaler : MonoBehaviour
{
    public Rect bounds;
    [SerializeField]
    private MeshRenderer _mesh;
    [SerializeField]
    private SwfClip _clip;

    float offsetX = 0;
    float offsetY = 0;

    public bool offsetImage = true;

    void Start()
    {
        if (_mesh)
        {
            offsetX = 0;
            Scale();
        }

        if (_clip)
            _clip.OnChangeClipEvent += OnChangeClip;
    }

    void Update()
    {
        Scale();
    }

    public void Scale()
    {
        if (!_mesh)
            return;

        _mesh.transform.localScale = new Vector3(1f, 1f, 1f);
        // Undoes the shift from the last pass before measuring.
        _mesh.transform.position -= new Vector3(offsetX, offsetY, 0);
        offsetX = 0;
        offsetY = 0;
        Rect rect = new Rect(_mesh.bounds.min, _mesh.bounds.size);
        // bounds is given in the mesh's local space. Converting its min and size gives a
        // world-space rectangle.
        var tl = _mesh.transform.TransformPoint(bounds.min);
        var br = _mesh.transform.TransformVector(bounds.size);
        Rect boundsWorld = new Rect(tl, br);
        // Returning here skips the disable at the end, so Update retries every frame until the
        // mesh has a size.
        if (rect.width < Mathf.Epsilon || rect.height < Mathf.Epsilon)
            return;

        float xscale = Mathf.Abs(boundsWorld.width / rect.width);
        float yscale = Mathf.Abs(boundsWorld.height / rect.height);
        float scale = Mathf.Min(xscale, yscale);

        MagicScaleClip(_clip, ref scale);

        // magicScale is applied before this cap, so the mesh is only ever shrunk or kept as is.
        if (scale >= 1)
            scale = 1;

        Rect destRect = new Rect(rect.min * scale, rect.size * scale);
        // Both rectangles are scaled about the world origin. For rect (0,0)-(4,2) and bounds
        // (-1,0)-(1,2), the scale is 0.5, the centers become (1,0.5) and (0,0.5), and so d.x = -1.
        var d = boundsWorld.center * scale - destRect.center;

        _mesh.transform.localScale = new Vector3(scale, scale, 1);
        if (offsetImage)
        {
            // Only the horizontal shift is applied and recorded, and offsetY stays 0.
            _mesh.transform.position += new Vector3(d.x, 0, 0);
            offsetX = d.x;
        }
        else
        {
            ExtraOffsetClip(_clip);
        }

        // Update stops here until OnChangeClip sets enabled again.
        enabled = false;
    }

    void OnChangeClip(SwfClip clip)
    {
        enabled = true;
    }

    void ExtraOffsetClip(SwfClip clip)
    {
        var metaData = GetMetadata(clip);
        if (metaData)
        {
            _mesh.transform.position += new Vector3(metaData.offset.x, metaData.offset.y, 0);
            offsetX = metaData.offset.x;
            offsetY = metaData.offset.y;
        }
    }

    void MagicScaleClip(SwfClip clip, ref float scale)
    {
        var metaData = GetMetadata(clip);
        if (metaData)
        {
            scale *= metaData.magicScale;
        }
    }

    void OnDrawGizmos()
    {
        var mesh = _mesh;
        if (mesh)
        {
            var bounds = mesh.bounds;
            PPGizmos.DrawBox(bounds.center, bounds.size.x, bounds.size.y);
        }
    }

    SkinMetadata GetMetadata(SwfClip clip)
    {
        // Logs the object's name, with its parent's name when there is one, and returns no
        // metadata.
        if (!clip || !clip.clip)
        {
            if (transform.parent) Debug.LogError(name + " " + transform.parent.name);
            else Debug.LogError(name);
            return null;
        }

        string n = clip.clip.name;
        // The metadata key is the clip name up to its first dot, so abc.def looks up abc. A name
        // without a dot yields no metadata.
        int i = n.IndexOf('.');
        if (i < 0) return null;
        n = n.Substring(0, i);

        return SkinMetadata.Find(n);
    }

    /// <summary>
    /// Draws the bounds outline at the object's position, scaled by lossyScale but not rotated.
    /// </summary>
    protected void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        var thisPos = transform.position;
        var scl = transform.lossyScale;
        var tmpRc = bounds;
        Gizmos.DrawLine(new Vector3(thisPos.x + tmpRc.xMin * scl.x, thisPos.y + tmpRc.yMin * scl.y, thisPos.z), new Vector3(thisPos.x + tmpRc.xMax * scl.x, thisPos.y + tmpRc.yMin * scl.y, thisPos.z));
        Gizmos.DrawLine(new Vector3(thisPos.x + tmpRc.xMax * scl.x, thisPos.y + tmpRc.yMin * scl.y, thisPos.z), new Vector3(thisPos.x + tmpRc.xMax * scl.x, thisPos.y + tmpRc.yMax * scl.y, thisPos.z));
        Gizmos.DrawLine(new Vector3(thisPos.x + tmpRc.xMax * scl.x, thisPos.y + tmpRc.yMax * scl.y, thisPos.z), new Vector3(thisPos.x + tmpRc.xMin * scl.x, thisPos.y + tmpRc.yMax * scl.y, thisPos.z));
        Gizmos.DrawLine(new Vector3(thisPos.x + tmpRc.xMin * scl.x, thisPos.y + tmpRc.yMax * scl.y, thisPos.z), new Vector3(thisPos.x + tmpRc.xMin * scl.x, thisPos.y + tmpRc.yMin * scl.y, thisPos.z));
    }
}
