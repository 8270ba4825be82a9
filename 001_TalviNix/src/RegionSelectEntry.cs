/*
 * One row of the region picker. Setup stores the region and writes its label, and Toggle reports
 * the row to its OnSubmit subscribers, which RegionSelectMenu uses to move the tick.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
    public class RegionSelectEntry : MonoBehaviour
    {
        [Header("References")]
        public Text text;
        public TextMeshProUGUI textTPro;
        public GameObject tick;
        public Action<RegionSelectEntry> OnSubmit;
        public Selectable selectable;

        public UI.RegionCode Code { get; protected set; }

        public void Select()
        {
            selectable.Select();
        }

        /// <summary>
        /// The label is the upper-cased code, a dash and the name, or just the name when the code
        /// is empty. Only textTPro is written here.
        /// </summary>
        public void Setup(UI.RegionCode regionCode)
        {
            Code = regionCode;
            if (!string.IsNullOrEmpty(regionCode.code))
            {
                textTPro.text = string.Format("{0} - {1}",regionCode.code.ToUpper(), regionCode.localize? LocalizationManager.Instance.TryGetLocalizedText(regionCode.localizedString) : regionCode.localizedString);
            }
            else
            {
                textTPro.text = regionCode.localize? LocalizationManager.Instance.TryGetLocalizedText(regionCode.localizedString) : regionCode.localizedString;
            }
        }

        public void Toggle()
        {
            // Does nothing when no handler is attached.
            OnSubmit?.Invoke(this);
        }
    }
}
