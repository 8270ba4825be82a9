/*
 * One deployable entry, with an icon, a currency cost text and a cooldown fill, plus separate
 * active and inactive layouts. It tracks the cost, the owner's current currency and a cooldown
 * that ticks down locally. Every change goes through _RecheckAvailability. That method greys the
 * icon and background when the item is unaffordable or cooling down, turns the cost text to the
 * unavailable color when it is unaffordable, and shows the cooldown fill only when the item is
 * affordable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TalviNix.UI;
using TalviNix.Inventory;

namespace TalviNix
{

    public class WidgetDeployableItem : MonoBehaviour
    {
        [Header("Display References")]
        public Image itemIcon;
        public Image backgroundImage;
        public Image cooldownImage;
        public TMP_Text costText;

        [Header("Layout References")]
        public GameObject activeOnlyParent;
        public GameObject inactiveOnlyParent;

        public TweenAnimator activeTween;
        public TweenAnimator inactiveTween;

        [Header("Parameters")]
        public Color availableColor = Color.white;
        public Color unavailableColor = Color.white * 0.5f;
        public Color textCurrencyAvailable = Color.white;
        public Color textCurrencyUnavailable = Color.red;

        private DeployerItem.ActiveDeployable _itemInfo;

        private int _currencyCost;
        private int _currentCurrencyCount;

        public float DisplayedCd { get; set; }
        public float MaxCd { get; set; }

        public int CurencyCost
        {
            get
            {
                return _currencyCost;
            }
            set
            {
                _currencyCost = value;

                // A cost of zero hides the text, so free items show no price.
                if (value != 0)
                {
                    costText.enabled = true;
                    costText.text = value.ToString();
                }
                else
                {
                    costText.enabled = false;
                }
            }
        }

        public DeployerItem.ActiveDeployable ItemInfo
        {
            get
            {
                return _itemInfo;
            }
            set
            {
                _itemInfo = value;
                // The value must not be null, because its info is read for the icon.
                itemIcon.sprite = _itemInfo.info.icon;
            }
        }

        /// <summary>
        /// Switches between the two layouts, plays the matching tween, and rechecks so the colors
        /// fit the new state.
        /// </summary>
        public void SetActive(bool active)
        {
            activeOnlyParent.gameObject.SetActive(active);
            inactiveOnlyParent.gameObject.SetActive(!active);

            if (active)
            {
                activeTween.Play();
            }
            else
            {
                inactiveTween.Play();
            }

            _RecheckAvailability();
        }

        public void UpdateCurencyCount(int count)
        {
            _currentCurrencyCount = count;
            _RecheckAvailability();
        }

        public void UpdateDeltaTime(float deltaTime)
        {
            // Clamped to 0..MaxCd, so 0.3 seconds left with a delta of 0.5 gives 0 rather than a
            // negative value.
            DisplayedCd = Mathf.Clamp(DisplayedCd - deltaTime, 0, MaxCd);

            _RecheckAvailability();
        }

        private void _RecheckAvailability()
        {
            bool isAvailable = true;

            // Affordability is checked first, so an unaffordable item never shows the cooldown
            // fill, even while it is cooling down.
            if(_currentCurrencyCount < _currencyCost)
            {
                isAvailable = false;
                cooldownImage.enabled = false;
            }

            costText.color = isAvailable ? textCurrencyAvailable : textCurrencyUnavailable;

            if (isAvailable && DisplayedCd > 0)
            {
                cooldownImage.enabled = true;
                // For example, 2 of 8 seconds left gives a fill of 0.25.
                cooldownImage.fillAmount = DisplayedCd / MaxCd;
                isAvailable = false;
            }
            else
            {
                cooldownImage.enabled = false;
            }

            itemIcon.color = isAvailable ? availableColor : unavailableColor;
            backgroundImage.color = isAvailable ? availableColor : unavailableColor;
        }
    }
}
