/*
 * Menu where the player spends favor currency to raise a god's favor, which also shows how many of
 * that god's customization items are unlocked. OnSetup stores the god and an optional interaction
 * context. OnActivate shows the exit, favor panel and buy controls only when no context was given,
 * loads the currency item, god config and progress, then calls _UpdateData and _Refresh.
 * _UpdateData fixes the favor range the slider may cover, and the increment, decrement and slider
 * handlers move _deltaFavor inside it. GetFavor adds _deltaFavor to the god and recomputes; going
 * back and confirming are handed to the onGoBack and onConfirm callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TalviNix.Progression
{
    public class ReceiveGodFavorMenu : UI.SimpleMenu<ReceiveGodFavorMenu>
    {
        [Header("Favor increase")]
        public int favorIncrement = 10;

        public string maxLevelLocaleString = "menu_favor_max";
        public string godInfoLocale = "menu_favor_spend";
        public int maxBlessingsVikings = 4;
        public int maxBlessingsBoss = 3;
        public float confirmDelay = 1.5f;

        [Header("References")]
        public GameObject exitBtn;
        public GameObject confirmBtn;
        public GameObject favorPanel;
        public GameObject blessingElementPrefab;
        public RectTransform cardsPanel;
        public Button incFavorBtn;
        public Button decFavorBtn;
        public Slider favorSlider;
        public Button buyBtn;
        public TMP_Text shardsAmount;
        public Image maskCurrentFavor;
        public Image maskNewFavor;
        public TMP_Text infoGod;
        public TMP_Text currentLevelText;
        public TMP_Text nextLevelText;
        public CurrencyPanel currencyPanel;

        [Header("Parameters")]
        public float blessingTimePerElement;
        public float revealDelay;

        /// <summary>
        /// Null means the menu was opened as a plain favor request, which OnActivate uses to decide
        /// which controls are shown.
        /// </summary>
        GodInteractionContext _interactionContext;

        public Action onGoBack;
        public Action onConfirm;

        ItemProvider _god;
        /// <summary>
        /// Favor the player intends to add, kept between 0 and _maxDeltaFavor and reset to 0 by
        /// _UpdateData.
        /// </summary>
        int _deltaFavor;
        int _maxDeltaFavor;
        int _nextFavorThreshold;
        int _currLvlThreshold;
        int _currentLevel;

        GodFavorData _godData;
        GodProgress _godProgress;

        Inventory.ItemInfo _currencyInfo;
        Inventory.Item _currencyItem;

        int _shardsAmount;
        /// <summary>
        /// Slider fractions for the current favor and for the most favor reachable, both measured
        /// within the current level's threshold band.
        /// </summary>
        float _minFavorPerc;
        float _maxFavorPerc;
        /// <summary>
        /// Guard that makes ChangeFavor ignore slider changes made by _SetSlider.
        /// </summary>
        bool _valueFeedback = false;

        protected override void Awake()
        {
            base.Awake();
        }

        public override void OnSetup(UI.MenuParameters parameters)
        {
            // Parameters of any other type are ignored, leaving _god and the context as they were.
            var favorParams = parameters as GodFavorMenuParameters;
            if (favorParams != null)
            {
                _god = favorParams.god;
                _interactionContext = favorParams.context;
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();

            bool isRequestFavor = _interactionContext == null;

            exitBtn.SetActive(isRequestFavor);
            favorPanel.SetActive(isRequestFavor);
            buyBtn.gameObject.SetActive(isRequestFavor);

            confirmBtn.SetActive(true);

            _currencyInfo = GameManagers.Inventory.Database.GetItemInfo(GameManagers.Progression.Gods.godsConfig.favorCurrencyId);
            _currencyItem = GameManagers.Inventory.GetUserItems().GetItem(_currencyInfo);

            _godData = GameManagers.Progression.Gods.GetGodFavorConfig(_god);
            _godProgress = GameManagers.Progression.Gods.GetGodProgress((int)_god);

            infoGod.text = string.Format(LocalizationManager.Instance.TryGetLocalizedText(godInfoLocale), LocalizationManager.Instance.TryGetLocalizedText(_godData.formalNameTag));

            _UpdateData();
            _Refresh();
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
        }

        #region UI

        public override void OnBackPressed()
        {
            if (onGoBack != null)
                onGoBack();
        }

        public void Confirm()
        {
            if (onConfirm != null)
                onConfirm();
        }

        #endregion

        public void SetPanelVisibility(bool visibilty)
        {
            favorPanel.SetActive(visibilty);
            confirmBtn.SetActive(visibilty);
        }

        public void GetFavor()
        {
            // Adds the staged amount; _UpdateData then resets _deltaFavor to 0 and recomputes the
            // range from the new favor.
            GameManagers.Progression.Gods.AddFavor(_god, _deltaFavor);

            _UpdateData();
            _Refresh();
        }

        public void IncrementFavor()
        {
            // Example: with favorIncrement 10 and _maxDeltaFavor 50, pressing at 45 gives min(55,
            // 50) = 50.
            int incAmount = Mathf.Min(favorIncrement, _maxDeltaFavor);
            _deltaFavor = Mathf.Min(_deltaFavor + incAmount, _maxDeltaFavor);

            _UpdateSlider();
            _Refresh();
        }

        public void DecrementFavor()
        {
            _deltaFavor = Mathf.Max(_deltaFavor - favorIncrement, 0);

            _UpdateSlider();
            _Refresh();
        }

        public void IncrementFullFavor()
        {
            _deltaFavor = _maxDeltaFavor;

            _UpdateSlider();
            _Refresh();
        }

        public void DecrementEmptyFavor()
        {
            _deltaFavor = 0;

            _UpdateSlider();
            _Refresh();
        }

        public void ChangeFavor()
        {
            if (_valueFeedback)
                return;

            // Keeps the handle between the current favor and the reachable maximum, writing the
            // clamped value back to the slider when it moved.
            var minmaxValue_value = Mathf.Clamp(favorSlider.value, _minFavorPerc, _maxFavorPerc);

            if (minmaxValue_value != favorSlider.value)
                _SetSlider(minmaxValue_value);

            // Maps slider position to favor: with bounds 0.3 and 0.8 and _maxDeltaFavor 50, a
            // slider value of 0.55 gives 0.5 * 50 = 25.
            _deltaFavor = Mathf.RoundToInt(Mathf.InverseLerp(_minFavorPerc, _maxFavorPerc, minmaxValue_value) * _maxDeltaFavor);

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

        void _UpdateSlider()
        {
            // The range is zero at max level or without currency; returning here avoids dividing
            // by zero.
            if (_maxDeltaFavor == 0)
                return;

            // Example: 25 of 50 gives 0.5, which places the slider at 0.55 between bounds 0.3 and
            // 0.8.
            float value = (float)_deltaFavor / _maxDeltaFavor;

            _SetSlider(Mathf.Lerp(_minFavorPerc, _maxFavorPerc, value));
        }

        void _UpdateData()
        {
            if (_currencyItem != null)
                _shardsAmount = _currencyItem.count;
            else
                _shardsAmount = 0;

            _deltaFavor = 0;

            _currentLevel = _godData.FindCurrentLevel(_godProgress.favor);

            // At max level both bounds are 1, so the slider stays full and nothing can be added.
            if (_godData.MaxLevelReached(_godProgress))
            {
                _minFavorPerc = 1;
                _maxFavorPerc = 1;
                _maxDeltaFavor = 0;
            }
            else
            {
                _currLvlThreshold = _godData.GetFavorThreshold(_currentLevel);
                _nextFavorThreshold = _godData.GetFavorThreshold(_currentLevel + 1);

                int maxFavorByCurrency = GameManagers.Progression.Gods.GetGodFavorForCurrency(_shardsAmount);
                // Limited both by the favor left to the next threshold and by what the shards can
                // buy. Example: thresholds 100 and 200, favor 130 and shards worth 50 give min(70,
                // 50) = 50, so the slider spans 0.3 to 0.8.
                _maxDeltaFavor = Mathf.Min(_nextFavorThreshold - _godProgress.favor, maxFavorByCurrency);

                _minFavorPerc = Mathf.InverseLerp(_currLvlThreshold, _nextFavorThreshold, _godProgress.favor);
                _maxFavorPerc = Mathf.InverseLerp(_currLvlThreshold, _nextFavorThreshold, _godProgress.favor + _maxDeltaFavor);
            }

            _SetSlider(_minFavorPerc);
        }

        void _Refresh()
        {
            currencyPanel.Refresh();

            int totalItems = 0;

            // The predicate counts this god's items that don't require max level into totalItems
            // as a side effect and returns true for the unlocked ones, so totalItems is filled
            // during this call.
            var amountHelmetsUnlocked = ProgressionManager.GetCustomizationElementsCount(elementData =>
            {
                if (_god != elementData.element.itemProvider)
                    return false;

                if (elementData.blueprintInfo.requiresMaxLevel)
                    return false;

                totalItems++;

                if (elementData.unlocked)
                    return true;

                return false;
            });

            currentLevelText.text = amountHelmetsUnlocked.ToString();
            maskCurrentFavor.fillAmount = (float)amountHelmetsUnlocked / totalItems;
        }
    }
}
