/*
 * Moves UI selection with Tab to the next selectable below, or with Shift+Tab to the one above.
 * When there is none, it wraps to the far end, and it starts editing when the new target is an
 * input field.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace BravelandOnline
{
    public class UGuiNextOnTab : MonoBehaviour
    {
        EventSystem system;

        private void Update()
        {
            // Retries each frame until an EventSystem is current.
            if (!system)
            {
                system = EventSystem.current;
                if (!system)
                    return;
            }

            if (system.currentSelectedGameObject == null)
                return;

            if (Input.GetKeyDown(KeyCode.Tab))
            {
                var current = system.currentSelectedGameObject.GetComponent<Selectable>();
                if (current == null)
                    return;

                bool moveUp = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                var next = moveUp ? current.FindSelectableOnUp() : current.FindSelectableOnDown();

                // Wraps around. With fields A, B and C stacked and C selected, Tab finds nothing
                // below, so the walk climbs from C up to A.
                if (next == null)
                {
                    next = current;
                    Selectable sel;
                    if (moveUp)
                    {
                        while ((sel = next.FindSelectableOnDown()) != null)
                            next = sel;
                    }
                    else
                    {
                        while ((sel = next.FindSelectableOnUp()) != null)
                            next = sel;
                    }
                }

                var inputfield = next.GetComponent<InputField>();
                if (inputfield != null)
                    inputfield.OnPointerClick(new PointerEventData(system));

                system.SetSelectedGameObject(next.gameObject);
            }
        }
    }
}
