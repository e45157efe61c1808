using UnityEngine;

/// <summary>
/// A background that shows only a part (uvArea) of its texture, e.g. to keep the picture's aspect on any screen.
/// </summary>
[AddComponentMenu("PP Graphics/Background Area")]
public class PPBackgroundArea : PPBackground
{
    public Rect startUVArea = new Rect(0f, 0f, 1f, 1f);

    private bool _uvAreaChanged;

    public Rect uvArea
    {
        get { return _uvAreaChanged ? uvRect : startUVArea; }
        set
        {
            _uvAreaChanged = true;
            uvRect = value;
        }
    }

    protected override void Start()
    {
        if (!_uvAreaChanged)
        {
            uvRect = startUVArea;
        }
        base.Start();
    }
}
