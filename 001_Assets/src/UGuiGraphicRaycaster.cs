/*
 * Restricts a canvas's UI raycasts to pointers that the touch manager places over this canvas's
 * own touch layer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UGuiGraphicRaycaster : GraphicRaycaster
{
    PPTouchLayer _touchLayer;

    public PPTouchLayer touchLayer
    {
        get
        {
            // Resolved once and cached. It is the layer of an enclosing TouchLayerArea if one is
            // found, otherwise the manager's ground layer.
            if (_touchLayer == null)
            {
                var layer = TouchLayerArea.FindLayer(this);
                _touchLayer = layer ? layer.Layer : GlobalSingletonBehaviour<PPTouchManager>.current.groundLayer;
            }
            return _touchLayer;
        }
    }

    public override void Raycast(UnityEngine.EventSystems.PointerEventData eventData, List<UnityEngine.EventSystems.RaycastResult> resultAppendList)
    {
        var layer = GlobalSingletonBehaviour<PPTouchManager>.current.GetLayer(eventData.position);
        // If there is no layer at the pointer, the raycast goes through. If the pointer is over a
        // different layer, this canvas reports no hits.
        if (layer != null && layer != touchLayer)
            return;

        base.Raycast(eventData, resultAppendList);
    }
}
