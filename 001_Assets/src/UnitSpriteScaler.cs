/*
 * Shrinks and shifts a sprite so it fits inside the bounds rectangle, and recomputes whenever the
 * sprite's animation changes. Each pass restores the sprite's start scale and offset, measures it,
 * and picks the largest uniform factor that fits without exceeding the start scale. It then
 * centers the sprite horizontally, and vertically only when changeSpriteCenter is set.
 */
using UnityEngine;

[RequireComponent(typeof(PPSprite))]
public class UnitSpriteScaler : MonoBehaviour
{
    public Rect bounds;
    public bool changeSpriteCenter = false;

    [System.NonSerialized]
    private PPSprite _sprite;
    private bool _started;

    // Use this for initialization
    void Start()
    {
        _started = true;
        if (!_sprite)
        {
            _sprite = GetComponent<PPSprite>();
            InitialState();
        }
        if (_sprite)
        {
            Scale();
            // This is the first subscription. The first OnEnable runs before Start and skips it.
            _sprite.onAnimationChanged += OnAnimationChanged;
        }
    }

    void ResetState()
    {
        _sprite.SetScaleOffset(_sprite.startScale, _sprite.startOffset);
    }

    void InitialState()
    {
    }

    public void Scale()
    {
        if (!_sprite)
            return;

        // Measuring from the start state keeps factors from compounding across repeated calls.
        ResetState();

        var spriteArea = _sprite.GetSpriteArea(Vector2.one, Vector2.zero);

        // These are the divisors used below, so a zero would make a factor infinite.
        if (spriteArea.width == 0 || spriteArea.yMax == 0 || spriteArea.yMin == 0)
            return;

        var widthFactor = Mathf.Abs(bounds.width / spriteArea.width);
        // Without changeSpriteCenter, the bottom and top edges are fitted separately around the
        // sprite's own origin. For example, bounds yMin -10 and yMax 80 against sprite values -20
        // and 100 give min(0.5, 0.8) = 0.5.
        var heightFactor = changeSpriteCenter ? Mathf.Abs(bounds.height / spriteArea.height) : Mathf.Min(Mathf.Abs(bounds.yMin / spriteArea.yMin), Mathf.Abs(bounds.yMax / spriteArea.yMax));
        // Capped at startScale.x so the sprite is never enlarged beyond its start size. A bounds
        // width of 100 over a sprite width of 200 gives 0.5.
        var fitFactor = Mathf.Min(_sprite.startScale.x, Mathf.Min(widthFactor, heightFactor));

        var scaledArea = new Rect(
            fitFactor * spriteArea.x,
            fitFactor * spriteArea.y,
            fitFactor * spriteArea.width,
            fitFactor * spriteArea.height);

        var centerOffset = bounds.center - scaledArea.center;

        centerOffset.x = Mathf.Round(centerOffset.x);
        // With the scaled x span from -40 to 60 and bounds from -50 to 50, the offset is -10. y
        // stays 0 unless the center may move.
        centerOffset.y = changeSpriteCenter ? Mathf.Round(centerOffset.y) : 0;
        _sprite.SetScaleOffset(new Vector2(fitFactor, fitFactor), centerOffset);
    }

    void OnEnable()
    {
        if (!_sprite)
        {
            _sprite = GetComponent<PPSprite>();
            InitialState();
        }
        // Runs only on re-enables after Start. Each OnDisable unsubscribes, so one subscription is
        // active while the component is enabled.
        if (_started && _sprite)
        {
            Scale();
            _sprite.onAnimationChanged += OnAnimationChanged;
        }
    }

    void OnDisable()
    {
        if (_sprite)
        {
            _sprite.onAnimationChanged -= OnAnimationChanged;
        }
    }

    void OnAnimationChanged(PPSprite s)
    {
        Scale();
    }

    protected void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        var thisPos = transform.position;
        var scl = transform.lossyScale;
        var tmpRc = bounds;
        // Draws the bounds as four lines around the object's position, scaled by lossyScale.
        // Rotation is not applied.
        Gizmos.DrawLine(new Vector3(thisPos.x + tmpRc.xMin * scl.x, thisPos.y + tmpRc.yMin * scl.y, thisPos.z), new Vector3(thisPos.x + tmpRc.xMax * scl.x, thisPos.y + tmpRc.yMin * scl.y, thisPos.z));
        Gizmos.DrawLine(new Vector3(thisPos.x + tmpRc.xMax * scl.x, thisPos.y + tmpRc.yMin * scl.y, thisPos.z), new Vector3(thisPos.x + tmpRc.xMax * scl.x, thisPos.y + tmpRc.yMax * scl.y, thisPos.z));
        Gizmos.DrawLine(new Vector3(thisPos.x + tmpRc.xMax * scl.x, thisPos.y + tmpRc.yMax * scl.y, thisPos.z), new Vector3(thisPos.x + tmpRc.xMin * scl.x, thisPos.y + tmpRc.yMax * scl.y, thisPos.z));
        Gizmos.DrawLine(new Vector3(thisPos.x + tmpRc.xMin * scl.x, thisPos.y + tmpRc.yMax * scl.y, thisPos.z), new Vector3(thisPos.x + tmpRc.xMin * scl.x, thisPos.y + tmpRc.yMin * scl.y, thisPos.z));
    }
}
