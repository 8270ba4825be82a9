/*
 * Lets the player pick an amount of favor to add to a god and shows its currency cost. On
 * activation the menu looks up the currency item and the god's favor config and progress.
 * _UpdateData then computes how much favor can be added toward the next level, and _Refresh
 * redraws the shard count, two fill bars and button states. Buttons and slider move a pending
 * _deltaFavor and stay in step with each other, and GetFavor commits it. While open, the menu
 * turns off the halls controller and raises the camera's manual-control counter, undoing both on
 * deactivation.
 */
using TalviNix.Inventory;
using TalviNix.Progression;
using TalviNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TalviNix
{
    public class GodFavorMenu : SimpleMenu<GodFavorMenu>
    {
        public int favorIncrement = 10;
        public Button incFavorBtn;
        public Button decFavorBtn;
        public Slider favorSlider;
        public Button confirmBtn;
        public Text shardsAmount;
        public TextMeshProUGUI shardsAmountTPro;
        public Image maskCurrentFavor;
        public Image maskNewFavor;
        public Text infoGod;

        private ItemProvider _god;
        private int _deltaFavor = 0;
        private int _maxDeltaFavor;
        private int _nextFavorThreshold;
        private int _currLvlThreshold;

        private GodFavorData _godData;
        private GodProgress _godProgress;
        private ItemInfo _currencyInfo;
        private Item _currencyItem;
        private int _shardsAmount;

        /// <summary>
        /// Slider and fill bounds as fractions of the current level's favor range: the god's
        /// present favor, and present favor plus _maxDeltaFavor.
        /// </summary>
        private float _minFavorPerc;
        private float _maxFavorPerc;

        /// <summary>
        /// Set while code writes the slider, so ChangeFavor ignores the value-changed callback this
        /// triggers.
        /// </summary>
        private bool _valueFeedback = false;

        protected override void Awake()
        {
            base.Awake();
        }

        public override void OnActivate()
        {
            base.OnActivate();

            if (HallsOfFavorController.Instance)
            {
                HallsOfFavorController.Instance.ControllerActive = false;
            }

            if (HallsOfFavorCamera.Instance)
            {
                HallsOfFavorCamera.Instance.DisableManualControl++;
            }

            _currencyInfo = GameManagers.Inventory.Database.GetItemInfo(GameManagers.Progression.Gods.godsConfig.favorCurrencyId);
            _currencyItem = GameManagers.Inventory.GetUserItems().GetItem(_currencyInfo);

            _godData = GameManagers.Progression.Gods.GetGodFavorConfig(_god);
            _godProgress = GameManagers.Progression.Gods.GetGodProgress((int)_god);

            infoGod.text = LocalizationManager.Instance.TryGetLocalizedText(_godData.formalNameTag);
            _UpdateData();
            _Refresh();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            if (HallsOfFavorController.Instance)
            {
                HallsOfFavorController.Instance.ControllerActive = true;
            }

            if (HallsOfFavorCamera.Instance)
            {
                HallsOfFavorCamera.Instance.DisableManualControl--;
            }
        }

        public void GetFavor()
        {
            // Commits the pending amount, then recomputes the limits from the new favor and shard
            // count and resets the pending amount to 0.
            GameManagers.Progression.Gods.AddFavor(_god, _deltaFavor);
            _UpdateData();
            _Refresh();
        }

        public void IncrementFavor()
        {
            // A step never passes the limit: with an increment of 10, a limit of 25 and 20
            // pending, the step is 5.
            int step = Mathf.Min(favorIncrement, _maxDeltaFavor - _deltaFavor);
            _deltaFavor += step;
            _UpdateSlider();
            _Refresh();
        }

        public void DecrementFavor()
        {
            // Floors at 0, so 5 pending minus 10 gives 0.
            _deltaFavor = Mathf.Max(_deltaFavor - favorIncrement, 0);
            _UpdateSlider();
            _Refresh();
        }

        public void ChangeFavor()
        {
            //Prevent feedback loop
            if (_valueFeedback)
            {
                return;
            }

            //Clamp slider percentage
            float favorPercentage = Mathf.Clamp(favorSlider.value, _minFavorPerc, _maxFavorPerc);
            if (favorPercentage != favorSlider.value)
            {
                _SetSlider(favorPercentage);
            }

            _deltaFavor = Mathf.RoundToInt(Mathf.InverseLerp(_minFavorPerc, _maxFavorPerc, favorPercentage) * _maxDeltaFavor);

            _Refresh();
        }

        private int _GetCost()
        {
            return GameManagers.Progression.Gods.GetGodFavorCost(_god, _deltaFavor);
        }

        private void _SetSlider(float value)
        {
            _valueFeedback = true;
            favorSlider.value = value;
            _valueFeedback = false;
        }

        private void _UpdateSlider()
        {
            float p = _deltaFavor / (float)_maxDeltaFavor;
            _SetSlider(Mathf.Lerp(_minFavorPerc, _maxFavorPerc, p));
        }

        private void _UpdateData()
        {
            if (_currencyItem != null)
            {
                _shardsAmount = _currencyItem.count;
            }
            else
            {
                _shardsAmount = 0;
            }
            _deltaFavor = 0;

            //If reached max level disable button

            if (_godData.MaxLevelReached(_godProgress))
            {
                _minFavorPerc = 1f;
                _maxFavorPerc = 1f;
                _maxDeltaFavor = 0;
            }
            else
            {
                int currLvl = _godData.FindCurrentLevel(_godProgress.favor);
                _currLvlThreshold = _godData.GetFavorThreshold(currLvl);
                _nextFavorThreshold = _godData.GetFavorThreshold(currLvl + 1);

                int maxFavor = GameManagers.Progression.Gods.GetGodFavorForCurrency(_shardsAmount);
                // Limited both by what remains to the next level and by what the owned shards can
                // buy. Thresholds of 100 and 200, a favor of 150 and 30 affordable give a limit of
                // 30 and bounds of 0.5 and 0.8.
                _maxDeltaFavor = Mathf.Min(_nextFavorThreshold - _godProgress.favor, maxFavor);

                _minFavorPerc = Mathf.InverseLerp(_currLvlThreshold, _nextFavorThreshold, _godProgress.favor);
                _maxFavorPerc = Mathf.InverseLerp(_currLvlThreshold, _nextFavorThreshold, _godProgress.favor + _maxDeltaFavor);
            }

            _SetSlider(_minFavorPerc);
        }

        private void _Refresh()
        {
            shardsAmountTPro.text = _shardsAmount.ToString();
            maskCurrentFavor.fillAmount = _minFavorPerc;
            maskNewFavor.fillAmount = Mathf.InverseLerp(_currLvlThreshold, _nextFavorThreshold, _godProgress.favor + _deltaFavor);

            if (_maxDeltaFavor == 0)
            {
                incFavorBtn.enabled = false;
                decFavorBtn.enabled = false;
                confirmBtn.enabled = false;
                return;
            }

            // Shows the cost next to the owned shards only while something is pending.
            if (_deltaFavor != 0)
            {
                shardsAmountTPro.text = $"{_shardsAmount} ( -{_GetCost()} )";
            }

            // Increment is disabled once the pending amount reaches the limit.
            incFavorBtn.enabled = _maxDeltaFavor != _deltaFavor;
            decFavorBtn.enabled = _deltaFavor != 0;
            confirmBtn.enabled = _deltaFavor != 0;
        }
    }
}
