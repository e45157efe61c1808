using UnityEngine;

/// <summary>
/// This enumeration determines the position of the 
/// background layer which uses the anchors
/// </summary>
public enum PPBackgroundPivot {
    /// <summary>
    /// The background's pivot will bind to the center
    /// </summary>
    Center,
    /// <summary>
    /// The background's pivot will bind to the top-left corner
    /// </summary>
    TopLeft,
    /// <summary>
    /// The background's pivot will bind to the top-right corner
    /// </summary>
    TopRight,
    /// <summary>
    /// The background's pivot will bind to the bottom-left corner
    /// </summary>
    BottomLeft,
    /// <summary>
    /// The background's pivot will bind to the bottom-right corner
    /// </summary>
    BottomRight,
    /// <summary>
    /// The background's pivot will bind to the left edge
    /// </summary>
    Left,
    /// <summary>
    /// The background's pivot will bind to the right edge
    /// </summary>
    Right,
    /// <summary>
    /// The background's pivot will bind to the top edge
    /// </summary>
    Top,
    /// <summary>
    /// The background's pivot will bind to the bottom edge
    /// </summary>
    Bottom
}

/// <summary>
/// This enumeration determines how the layer will be 
/// calculateted if anchor contains no horizontal binding
/// </summary>
public enum PPAnchorHorizontal {
    None, Left, Right, Center, CenterAsOrthographicSize
}

public enum PPAnchorVertical {
    None, Top, Bottom, Center
}
