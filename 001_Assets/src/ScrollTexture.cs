/*
 * Scrolls a material's Shift parameter over time and lets an opacity controller switch both the
 * scrolling and the renderer on or off.
 */
using UnityEngine;

public class ScrollTexture : MonoBehaviour, IPPOpacityControllable
{
    public PPOpacityController OpacityController;
    public float Speed = 0.2f;
    public bool Invert;

    float Shift;

    void Start()
    {
        if (OpacityController)
            OpacityController.Register(this);
    }

    void Update()
    {
        // Repeat wraps the value into [0,1). For example, 0.95 plus 0.2 per second over 0.5 s
        // gives 1.05, which is stored as 0.05.
        Shift = Mathf.Repeat(Shift + Speed * Time.deltaTime, 1f);
        GetComponent<Renderer>().material.SetFloat("Shift", Shift);
    }

    // Opacity stuff
    void OnDestroy()
    {
        if (OpacityController)
            OpacityController.Unregister(this);
    }

    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        if (!this) return; // don't answer when destroyed
        // Normally active while any opacity remains. With Invert, it is active until opacity
        // reaches a full 1.
        bool shouldEnable = Invert ? value < 1 : value > 0;
        if (shouldEnable != enabled)
        {
            // Clearing enabled also stops Update, so scrolling pauses along with the renderer.
            enabled = shouldEnable;

            var r = GetComponent<Renderer>();
            if (r)
                r.enabled = shouldEnable;
        }
    }
}
