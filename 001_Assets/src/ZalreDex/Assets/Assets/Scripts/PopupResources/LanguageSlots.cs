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
            var configuration = Resources.Load<LocalizationConfiguration>("Configuration/PPLocalizationConfiguration");
            var position = Vector3.zero;
            foreach (var locale in configuration.locales)
            {
                var slot = Instantiate(slotPrototype);
                slot.transform.AttachTo(transform, position);
                slot.name = locale.code;
                slot.gameObject.SetActive(true);
                slot.Configure("flag_" + locale.code, locale.code, locale.title);
                position.y -= spacing;
            }
        }
    }
}
