/*
 * On Start, builds one language slot per configured locale by copying the prototype. Each slot is
 * named by its locale code, uses a "flag_" sprite, and sits below the last: with spacing 60 the
 * slots are at y 0, -60 and -120.
 */
using RalteNex;
using UnityEngine;

namespace CynoBex.UI
{
    public class LanguageSlots : MonoBehaviour
    {
        public LanguageSlot slotPrototype;
        public float spacing = 60f;

        private void Start()
        {
            LocalizationConfiguration configuration = Resources.Load<LocalizationConfiguration>("Configuration/PPLocalizationConfiguration");
            Vector3 position = Vector3.zero;
            foreach (LocalizationInfo locale in configuration.locales)
            {
                LanguageSlot slot = Instantiate(slotPrototype);
                slot.transform.AttachTo(transform, position);
                slot.name = locale.code;
                // Copies keep the prototype's active state, so each one is switched on here.
                slot.gameObject.SetActive(true);
                slot.Configure("flag_" + locale.code, locale.code, locale.title);
                position.y -= spacing;
            }
        }
    }
}
