/*
 * Drives a shrine menu that pauses the game while open and shows one of three layouts: a toll
 * payment, a level purchase, or a heal or fire refill bought in units. Each static Open overload
 * opens the menu and hands a parameter object to a matching _OpenAs method. That method toggles
 * panels, fills texts and stores two delegates: _onSelectionChange for the arrow buttons and
 * _onConfirm for the buy button. Selection handlers recompute _currentInteractionCost and call
 * _SetInteractable, and the confirm closure later passes that same field to the parameter's
 * ConsumeCurency. Each parameter class reuses one static instance and wraps the inventory holding
 * the currency.
 */
using System;
using System.Collections.Generic;
using TalviNix.Serialization;
using TalviNix.Inventory;
using TalviNix.LevelUp;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.UI
{
	public class TotemInteractionMenu : SimpleMenu<TotemInteractionMenu>
	{
		[Header("General")]
		public TMP_Text menuTitleText;

		public GameObject levelUpParent;
		public GameObject increaseParent;
		public GameObject tollParent;

		public Image[] currencyIcons;
		public Color tintedColor = Color.gray;
		[Space]
		public Color desaturatedColor;
		public Graphic[] desaturatableGraphics;
		public Graphic[] tintedGraphics;
		public Selectable[] interactables;

		public GameObject leftArrowObject;
		public GameObject rightArrowObject;


		[Header("Toll interaction")]
		public TMP_Text tollMessageText; //the message says totem description
		public TMP_Text tollButtonCostText; //show the amount of currency needed to activate this shrine
		public TMP_Text tollCurrencyAmmount;


		//LEVEL UP VARIABLES__________________________________________________________________________________________________________
		[Header("Level Up Interaction")] public string levelUpTitle = "item_lore_levelingshrine_title";
		public TMP_Text currentLevelText; //show the current level
		public TMP_Text levelUpDescriptionText; //show what the level represents
		public Image[] levelUpIcons;
		public TMP_Text
			levelUpNextText; //show max level or next level


		public TMP_Text levelUpButtonCostText; //show the amount of currency needed to reach the following level
		public GameObject levelUpButton;

		//HEAL AND FIRE SHRINES_____________________________________________________________________________________________________________
		[Header("Heal and Fire Shrines")] public string healTitle = "item_lore_fireshrine_title";
		public GameObject healShrineParent;
		public GameObject healShrineCurrent;
		public GameObject healShrineIcon;
		public TMP_Text currentHpText;
		public TMP_Text buyHealText;
		public TMP_Text remainingHealText;
		public TMP_Text remainingHealUnitsText;

		[Space]
		public string fireTitle = "item_lore_fireshrine_title";
		public GameObject fireShrineParent;
		public GameObject fireShrineCurrent;
		public GameObject fireShrineIcon;
		public TMP_Text currentFireText;
		public TMP_Text buyFireText;
		public TMP_Text remainingFireText;
		public TMP_Text remainingFireUnitsText;

		[Space] public TMP_Text increaseButtonCostText;


		private Action<int> _onSelectionChange;
		private Action _onConfirm;

		/// <summary>
		/// Undiscounted price of the current selection, written by each layout's handler and read
		/// only when confirm fires, so the purchase charges the last selection shown.
		/// </summary>
		int _currentInteractionCost = 0;
		//LEVEL UP VARIABLES________________________________________________________________________________________________________________
		int _curNextLevel = 0;
		LevelUpTotemParam _levelUpTotemParam;
		//HEAL AND FIRE VARIABLES____________________________________________________________________________________________________________
		int _fireUnitsCart;
		FireTotemParam _fireTotemParam;

		int _healthUnitsCart;
		LifeTotemParam _lifeTotemParam;
		
		[Header("Texts")]
		public string maxTextTag = "menu_favor_max";

		/// <summary>
		/// Colors captured in Awake so _SetInteractable can restore each graphic after greying it
		/// out.
		/// </summary>
		private Dictionary<Graphic, Color> _initialColorTable = new Dictionary<Graphic, Color>();

		protected override void Awake()
		{
			base.Awake();

			// A graphic listed twice, or in both arrays, makes Dictionary.Add throw, so each
			// graphic must appear exactly once.
			for (int i = desaturatableGraphics.Length - 1; i >= 0; i--)
			{
				_initialColorTable.Add(desaturatableGraphics[i], desaturatableGraphics[i].color);
			}

			for (int i = tintedGraphics.Length - 1; i >= 0; i--)
			{
				_initialColorTable.Add(tintedGraphics[i], tintedGraphics[i].color);
			}
		}

		/// <summary>
		/// Opens the menu first and only then configures Instance for a level purchase; the other
		/// three overloads follow the same order.
		/// </summary>
		public static void Open(LevelUpTotemParam levelUpPara) 
		{
			Menu<TotemInteractionMenu>.Open(null);
				
			Instance._OpenAsLevelUp(levelUpPara);
		}

		public static void Open(LifeTotemParam lifePara) 
		{
			Menu<TotemInteractionMenu>.Open(null);
			
			Instance._OpenAsHeal(lifePara);
		}

		public static void Open(FireTotemParam firePara) 
		{
			Menu<TotemInteractionMenu>.Open(null);
				
			Instance._OpenAsFire(firePara);
		}

		public static void Open(TollTotemParam tollParam)
		{
			Menu<TotemInteractionMenu>.Open(null);

			Instance._OpenAsToll(tollParam);
		}



		/// <summary>
		/// Base for the menu parameters: holds the inventory and currency item, reports how much
		/// currency the player owns and removes it when a purchase is confirmed.
		/// </summary>
		public abstract class MenuTotemParam : MenuParameters
		{
			public Action<int> onConsumeCurency;

			protected IItemContainer _inventory;

			protected ItemInfo _curencyInfo;


			protected MenuTotemParam(IItemContainer invetory, ItemInfo currencyInfo)
			{
				_inventory = invetory;
				_curencyInfo = currencyInfo;
			}

			/// <summary>
			/// Returns the stack count of the currency item, or 0 when the inventory returns no
			/// item for it.
			/// </summary>
			public virtual int GetAvailableCurrency()
			{
				Item item = _inventory.GetItem(_curencyInfo);

				if (item != null)
				{
					return item.count;
				}
				else
				{
					return 0;
				}
			}

			public virtual void ConsumeCurency(int currencyCount)
			{
				// Listeners receive the count RemoveItems reports; the heal and fire overrides
				// report the requested amount instead.
				int removeCount = _inventory.RemoveItems(_curencyInfo, currencyCount);

				if (onConsumeCurency != null)
				{
					onConsumeCurency.Invoke(removeCount);
				}
			}

			public ItemInfo GetCurrencyInfo()
			{
				return _curencyInfo;
			}

		}

		public class TollTotemParam : MenuTotemParam
		{
			public int activationCost = 10;
			public string tollName;
			public string tollDescription;

			/// <summary>
			/// One shared instance per parameter type. Create reuses it and overwrites the
			/// inventory, currency and text fields, so any earlier reference sees the new values,
			/// while fields such as activationCost keep whatever was last assigned.
			/// </summary>
			private static TollTotemParam s_menPar;


			private TollTotemParam(IItemContainer itemContainer, ItemInfo currencyInfo) : base(itemContainer, currencyInfo)
			{
			}
		
			public static TollTotemParam Create(IItemContainer itemContainer, ItemInfo currencyInfo, string name, string description)
			{
				if(s_menPar == null)
				{
					s_menPar = new TollTotemParam(itemContainer, currencyInfo);
				}

				s_menPar._inventory = itemContainer;
				s_menPar._curencyInfo = currencyInfo;
				s_menPar.tollName = name;
				s_menPar.tollDescription = description;
			
				return s_menPar;
			}
		
		
		}

		public class FireTotemParam : MenuTotemParam
		{
			public int costPerUnit = 1;
			public int firePerUnit = 2 * 60;
			public int unitsTotalStock = 10;
			public int extraUnitDiscount;

			ISurvivalMode _survivalMode;

			private static FireTotemParam s_menPar;

			private FireTotemParam(IItemContainer itemContainer, ItemInfo currencyInfo) : base(itemContainer, currencyInfo)
			{
				// Read only here, when the shared instance is first built, so later Create calls
				// keep it; it is null if the match mode does not implement ISurvivalMode.
				_survivalMode = GameManagers.Match.Mode as ISurvivalMode;
			}

			public static FireTotemParam Create(IItemContainer itemContainer, ItemInfo currencyInfo)
			{
				if(s_menPar == null)
				{
					s_menPar = new FireTotemParam(itemContainer, currencyInfo);
				}

				s_menPar._inventory = itemContainer;
				s_menPar._curencyInfo = currencyInfo;
			
				return s_menPar;
			}

			/// <summary>
			/// Removes the discounted price from GetAdjustedPrice, but notifies listeners with the
			/// undiscounted count passed in.
			/// </summary>
			public override void ConsumeCurency(int currencyCount)
			{
				_inventory.RemoveItems(_curencyInfo, GetAdjustedPrice(currencyCount));

				if (onConsumeCurency != null)
				{
					onConsumeCurency.Invoke(currencyCount);
				}
			}

			public int GetMaxFire()
			{
				return (int) _survivalMode.SurvivalParameters.lifeDuration;
			}

			public int GetCurrentFire()
			{
				return (int) GameManagers.Match.Timer.GetCountdownTime();
			}

			/// <summary>
			/// Units needed to refill the timer, capped by unitsTotalStock. With a maximum of 600,
			/// a current value of 300 and 120 per unit, 300 / 120 = 2.5 rounds up to 3, and min(10,
			/// 3) = 3. A full timer gives 0, and a current value above the maximum still yields 1
			/// through Mathf.Max.
			/// </summary>
			public int GetMaxAvailalableUnits()
			{
				int stockUnits = unitsTotalStock;

				int missingFire = GetMaxFire() - GetCurrentFire();

				if (missingFire == 0)
				{
					return 0;
				}
				
				int unitsForFill = Mathf.Max(1, Mathf.CeilToInt(( missingFire ) / (float) firePerUnit));
				
				return Mathf.Min(stockUnits,unitsForFill);
			}

			/// <summary>
			/// Takes extraUnitDiscount off for every unit after the first, and the discount is
			/// never negative. With costPerUnit 5, extraUnitDiscount 2 and cost 15, that is 3 units
			/// and 15 - 2*2 = 11. Because costPerUnit is a divisor, it must be nonzero.
			/// </summary>
			public int GetAdjustedPrice(int cost)
			{
				int unitCount = cost / costPerUnit;

				return cost - Mathf.Max(0, (unitCount - 1) * extraUnitDiscount);
			}
		}

		/// <summary>
		/// Applies the same unit, discount and stock rules as FireTotemParam to the avatar's hit
		/// points instead of the match timer.
		/// </summary>
		public class LifeTotemParam : MenuTotemParam
		{
			public int costPerUnit = 1;
			public int healthPerUnit = 2 * 60;
			public int unitsTotalStock = 10;
			public int extraUnitDiscount;

			AvatarState _avatarState;

			private static LifeTotemParam s_menPar;

			private LifeTotemParam(IItemContainer itemContainer, ItemInfo currencyInfo) : base(itemContainer, currencyInfo)
			{
			}

			public static LifeTotemParam Create(IItemContainer itemContainer, ItemInfo currencyInfo, AvatarState avatarState)
			{
				if(s_menPar == null)
				{
					s_menPar = new LifeTotemParam(itemContainer, currencyInfo);
				}

				s_menPar._avatarState = avatarState;
				s_menPar._inventory = itemContainer;
				s_menPar._curencyInfo = currencyInfo;
			
				return s_menPar;
			}

			public override void ConsumeCurency(int currencyCount)
			{
				_inventory.RemoveItems(_curencyInfo, GetAdjustedPrice(currencyCount));

				if (onConsumeCurency != null)
				{
					onConsumeCurency.Invoke(currencyCount);
				}
			}

			public int GetMaxHp()
			{
				return (int) _avatarState.MaxHitPoints;
			}

			public int GetCurrentHp()
			{
				return (int) _avatarState.HitPoints;
			}

			/// <summary>
			/// Hit points missing divided by healthPerUnit, rounded up, at least 1 and at most
			/// unitsTotalStock; at full health the result is 0.
			/// </summary>
			public int GetMaxAvailalableUnits()
			{
				int stockUnits = unitsTotalStock;

				int missingHp = GetMaxHp() - GetCurrentHp();

				if (missingHp == 0)
				{
					return 0;
				}
				
				int unitsForFill = Mathf.Max(1, Mathf.CeilToInt(( missingHp ) / (float) healthPerUnit));
				
				return Mathf.Min(stockUnits,unitsForFill);
			}

			public int GetAdjustedPrice(int cost)
			{
				int unitCount = cost / costPerUnit;

				return cost - Mathf.Max(0, (unitCount - 1) * extraUnitDiscount);
			}
		}

		/// <summary>
		/// Reads level state from a dynamic level-up listener, and prices each step by the
		/// tickCount of its entry in the levelUps table.
		/// </summary>
		public class LevelUpTotemParam : MenuTotemParam
		{
			public Action<int> onConsumeUnits;

			LevelUpCondition_Dynamic.DynamicLevelUpListener _dynamicLevelUpListener;

			private static LevelUpTotemParam s_menPar;

			public static LevelUpTotemParam Create(IItemContainer itemContainer, ItemInfo currencyInfo, LevelUpCondition_Dynamic.DynamicLevelUpListener dynamicLevelUpListener)
			{
				if(s_menPar == null)
				{
					s_menPar = new LevelUpTotemParam(itemContainer, currencyInfo);
				}

				s_menPar._dynamicLevelUpListener = dynamicLevelUpListener;
				s_menPar._inventory = itemContainer;
				s_menPar._curencyInfo = currencyInfo;
			
				return s_menPar;
			}

			private LevelUpTotemParam(IItemContainer itemContainer, ItemInfo currencyInfo) : base(itemContainer, currencyInfo)
			{
			}

			public int GetCurrentLevel()
			{
				return _dynamicLevelUpListener.CurrentLevel;
			}

			public int GetMaxLevel()
			{
				return _dynamicLevelUpListener.ConditionParams.GetLevelCap();
			}

			public int GetTotalLevelUpCost(int currentLevel, int nexLevel)
			{
				int cost = -1;

				// -1 signals that the current level has no entry left in the table.
				if (currentLevel >= _dynamicLevelUpListener.ConditionParams.levelUps.Length)
				{
					return cost;
				}

				// The range is inclusive: going from currentLevel 2 through step 3 with tickCounts
				// 5 and 7 gives -1 + 5 + 7 + 1 = 12. If nexLevel is below currentLevel, the loop
				// is skipped and the result is 0.
				for (int i = currentLevel; i <= nexLevel; i++)
				{
					cost += _dynamicLevelUpListener.ConditionParams.levelUps[i].tickCount;
				}

				// Cancels the -1 seed, so a reachable range returns the plain sum.
				cost = cost + 1;

				return cost;
			}

			public string GetLocalizedLevelUpName()
			{
				return LocalizationManager.Instance.TryGetLocalizedText(_dynamicLevelUpListener.ConditionParams.levelUpName);
			}

			public string GetLocalizedLevelUpDescription(int level)
			{
				// Fills the shared localized description template with the chosen step's own text;
				// level must be a valid index into levelUps.
				return string.Format(LocalizationManager.Instance.TryGetLocalizedText(_dynamicLevelUpListener.ConditionParams.levelUpDescriptionCommon),_dynamicLevelUpListener.ConditionParams.levelUps[level].levelUpDescription);
			}

			public Sprite GetLevelUpIcon()
			{
				return _dynamicLevelUpListener.ConditionParams.levelUpIcon;
			}
		
		}

		/// <summary>
		/// Toll layout: one fixed price and no arrows, with confirm available only when the owned
		/// currency covers activationCost.
		/// </summary>
		private void _OpenAsToll(TollTotemParam tollParam)
		{
			levelUpParent.SetActive(false);
			increaseParent.SetActive(false);
			tollParent.SetActive(true);
			
			_UpdateCurrencyIcons(tollParam.GetCurrencyInfo().icon);
			
			// Shows owned currency against the price, for example "7 / 10".
			tollCurrencyAmmount.text = string.Format("{0} / {1}", tollParam.GetAvailableCurrency(),tollParam.activationCost);
			tollButtonCostText.text = tollParam.activationCost.ToString();

			tollMessageText.text = LocalizationManager.Instance.TryGetLocalizedText(tollParam.tollDescription);

			menuTitleText.text = LocalizationManager.Instance.TryGetLocalizedText(tollParam.tollName);


			_SetInteractable(tollParam.GetAvailableCurrency() >= tollParam.activationCost, false, false);

			_currentInteractionCost = tollParam.activationCost;
			
			_onConfirm = () =>
			{
				tollParam.ConsumeCurency(_currentInteractionCost);

				OnBackPressed();
			};

		}

		void _OpenAsLevelUp(LevelUpTotemParam levelUpPara)
		{
			levelUpParent.SetActive(true);
			increaseParent.SetActive(false);
			tollParent.SetActive(false);
			
			_UpdateCurrencyIcons(levelUpPara.GetCurrencyInfo().icon);
			
			bool isMaxLevel = levelUpPara.GetMaxLevel() == levelUpPara.GetCurrentLevel();

			menuTitleText.text = levelUpPara.GetLocalizedLevelUpName();

			currentLevelText.text = levelUpPara.GetCurrentLevel().ToString();
			for (int i = levelUpIcons.Length - 1; i >= 0; i--)
			{
				levelUpIcons[i].sprite = levelUpPara.GetLevelUpIcon();
			}

			_levelUpTotemParam = levelUpPara;
			
			// At the cap, the menu shows the last step (index current - 1) and disables buying;
			// the _SetInteractable(false, ...) call after _SetLevelUpData overrides the state that
			// method just set.
			if (isMaxLevel)
			{
				_curNextLevel = levelUpPara.GetCurrentLevel() - 1;
				_SetLevelUpData(_curNextLevel);
				_SetInteractable(false, false, false);
				
				levelUpButton.SetActive(false);
			
			}
			else
			{
				// Starts the selection at the first step not yet bought, which leads to the next
				// level.
				_curNextLevel = levelUpPara.GetCurrentLevel();
				_SetLevelUpData(_curNextLevel);

				levelUpButton.SetActive(true);
				
				_onSelectionChange = _SelectNextLevel;
				
				_onConfirm = () =>
				{
					levelUpPara.ConsumeCurency(_currentInteractionCost);

					OnBackPressed();
				};

			}

		}
	
		void _OpenAsFire(FireTotemParam fireParam)
		{
			tollParent.SetActive(false);
			levelUpParent.SetActive(false);
			increaseParent.SetActive(true);
			healShrineParent.SetActive(false);
			fireShrineParent.SetActive(true);
			fireShrineCurrent.SetActive(true);
			healShrineCurrent.SetActive(false);
			healShrineIcon.SetActive(false);
			fireShrineIcon.SetActive(true);

			_UpdateCurrencyIcons(fireParam.GetCurrencyInfo().icon);

			menuTitleText.text = LocalizationManager.Instance.TryGetLocalizedText(fireTitle);

			// Times are shown as minutes:seconds, so 305 renders as 5:05.
			int currentFire = fireParam.GetCurrentFire();
			int maxFire = fireParam.GetMaxFire();
			currentFireText.text = string.Format("{0}:{1} / {2}:{3}",
				currentFire / 60, (currentFire % 60).ToString("00"),
				maxFire / 60, (maxFire % 60).ToString("00"));

			// Total duration of the whole stock, for example 10 units * 120 = 1200, shown as
			// 20:00.
			int remainingFire = fireParam.unitsTotalStock * fireParam.firePerUnit;
			remainingFireUnitsText.text = string.Format("{0}:{1}",
				remainingFire / 60, (remainingFire % 60).ToString("00"));

			// Starts with one unit and then applies a zero move, which clamps the cart against the
			// current limit and fills the texts. _fireTotemParam must be assigned before that call
			// because the handler reads it.
			_fireUnitsCart = 1;

			_fireTotemParam = fireParam;
			_ChangeFireShoppingCart(0);

			_onSelectionChange = _ChangeFireShoppingCart;
				
			// The closure reads _currentInteractionCost when confirm fires, so it charges the cart
			// last selected; ConsumeCurency applies the discount itself.
			_onConfirm = () =>
			{
				fireParam.ConsumeCurency(_currentInteractionCost);

				OnBackPressed();
			};

		}

		void _OpenAsHeal(LifeTotemParam lifeParam)
		{
			tollParent.SetActive(false);
			levelUpParent.SetActive(false);
			increaseParent.SetActive(true);
			healShrineParent.SetActive(true);
			fireShrineParent.SetActive(false);
			fireShrineCurrent.SetActive(false);
			healShrineCurrent.SetActive(true);
			healShrineIcon.SetActive(true);
			fireShrineIcon.SetActive(false);

			_UpdateCurrencyIcons(lifeParam.GetCurrencyInfo().icon);

			menuTitleText.text = LocalizationManager.Instance.TryGetLocalizedText(healTitle);

			int currentHp = lifeParam.GetCurrentHp();
			int maxHp = lifeParam.GetMaxHp();
			currentHpText.text = string.Format("{0} / {1}", currentHp, maxHp);

			// Total health the stock can give, shown as a plain number rather than the fire
			// layout's time format.
			int remainingLife = lifeParam.unitsTotalStock * lifeParam.healthPerUnit;
			remainingHealUnitsText.text = string.Format("{0}", remainingLife);

			// Same set-up order as the fire layout: reset to one unit, store the parameter, then
			// refresh with a zero move.
			_healthUnitsCart = 1;

			_lifeTotemParam = lifeParam;
			_ChangeHealthShoppingCart(0);

			_onSelectionChange = _ChangeHealthShoppingCart;
				
			_onConfirm = () =>
			{
				lifeParam.ConsumeCurency(_currentInteractionCost);

				OnBackPressed();
			};

		}

		void _UpdateCurrencyIcons(Sprite icon)
		{
			for (int i = currencyIcons.Length - 1; i >= 0; i--)
			{
				currencyIcons[i].sprite = icon;
			}
		}

		/// <summary>
		/// dir is -1 or +1 from the arrow handlers and 0 when opening. The cost is the undiscounted
		/// units * costPerUnit, and affordability is checked against that figure while the button
		/// shows the discounted price. Confirm stays off when no units are available. The left
		/// arrow appears only when more than one unit is possible and the cart is above 1, and the
		/// right arrow only while the cart is below the limit.
		/// </summary>
		void _ChangeHealthShoppingCart(int dir)
		{
			int maxUnits = _lifeTotemParam.GetMaxAvailalableUnits();
			
			_healthUnitsCart = Mathf.Clamp(_healthUnitsCart + dir, 1, maxUnits);
			
			_currentInteractionCost = _healthUnitsCart * _lifeTotemParam.costPerUnit;

			_SetInteractable(_currentInteractionCost <= _lifeTotemParam.GetAvailableCurrency() && maxUnits != 0, 
				maxUnits > 1 && _healthUnitsCart != 1, 
				maxUnits > 1 && _healthUnitsCart != maxUnits);
			buyHealText.text = string.Format("+ {0}",(_healthUnitsCart * _lifeTotemParam.healthPerUnit).ToString());
			
			increaseButtonCostText.text = _lifeTotemParam.GetAdjustedPrice(_currentInteractionCost).ToString();
		}

		void _ChangeFireShoppingCart(int dir)
		{
			int maxUnits = _fireTotemParam.GetMaxAvailalableUnits();
			
			_fireUnitsCart = Mathf.Clamp(_fireUnitsCart + dir, 1, maxUnits);

			_currentInteractionCost = _fireUnitsCart * _fireTotemParam.costPerUnit;

			_SetInteractable(_currentInteractionCost <= _fireTotemParam.GetAvailableCurrency() && maxUnits != 0, 
				maxUnits > 1 && _fireUnitsCart != 1, 
				maxUnits > 1 && _fireUnitsCart != maxUnits);
			// Fire is shown in whole minutes, for example 3 units * 120 / 60 = 6.
			buyFireText.text = (_fireUnitsCart * _fireTotemParam.firePerUnit / 60).ToString();

			increaseButtonCostText.text = _fireTotemParam.GetAdjustedPrice(_currentInteractionCost).ToString();
		}

		/// <summary>
		/// Moves the selected step within the range from the current level to the max level, then
		/// refreshes texts, price and arrows.
		/// </summary>
		void _SelectNextLevel(int dir)
		{
			_curNextLevel = Mathf.Clamp(_curNextLevel + dir, 
				_levelUpTotemParam.GetCurrentLevel(),
				_levelUpTotemParam.GetMaxLevel());

			_SetLevelUpData(_curNextLevel);
		}

		void _SetLevelUpData(int nextlevel)
		{
			// Arrows appear only when more than one level remains: left while the selection is
			// above the current level, right until it reaches the last step at max - 1. With
			// current 2 and max 5, step 2 shows only the right arrow and "3", and step 4 shows
			// only the left arrow and the max label.
			int levelsToGo = _levelUpTotemParam.GetMaxLevel() - _levelUpTotemParam.GetCurrentLevel();

			_currentInteractionCost = _levelUpTotemParam.GetTotalLevelUpCost(_levelUpTotemParam.GetCurrentLevel(),
				nextlevel);

			_SetInteractable(_currentInteractionCost <= _levelUpTotemParam.GetAvailableCurrency(), levelsToGo > 1 && nextlevel != _levelUpTotemParam.GetCurrentLevel(),
				levelsToGo > 1 && nextlevel != _levelUpTotemParam.GetMaxLevel() - 1);

			levelUpDescriptionText.text = _levelUpTotemParam.GetLocalizedLevelUpDescription(nextlevel);

			levelUpNextText.text = nextlevel + 1 < _levelUpTotemParam.GetMaxLevel()
				? (nextlevel + 1).ToString()
				: LocalizationManager.Instance.TryGetLocalizedText(maxTextTag);

			levelUpButtonCostText.text = _currentInteractionCost.ToString();
		}

		/// <summary>
		/// The game stays paused for as long as the menu is active.
		/// </summary>
		public override void OnActivate()
		{
			base.OnActivate();
			
			TalviNix.Game.GameStateManager.Instance.IsPaused = true;
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			
			TalviNix.Game.GameStateManager.Instance.IsPaused = false;
		}

		/// <summary>
		/// Greys out or restores both graphic groups, sets every selectable's interactable flag,
		/// then shows or hides each arrow; it depends on _initialColorTable having been filled in
		/// Awake.
		/// </summary>
		private void _SetInteractable(bool isInteractable, bool leftArrow, bool rightArrow)
		{
			for (int i = desaturatableGraphics.Length - 1; i >= 0; i--)
			{
				desaturatableGraphics[i].color = isInteractable ? _initialColorTable[desaturatableGraphics[i]] : desaturatedColor;
			}

			for (int i = tintedGraphics.Length - 1; i >= 0; i--)
			{
				tintedGraphics[i].color = isInteractable ? _initialColorTable[tintedGraphics[i]] : tintedColor;
			}

			for (int i = interactables.Length - 1; i >= 0; i--)
			{
				interactables[i].interactable = isInteractable;
			}
			
			rightArrowObject.SetActive(rightArrow);
			leftArrowObject.SetActive(leftArrow);
		}

		/// <summary>
		/// The arrow handlers forward -1 or +1 to whichever selection handler the last layout set,
		/// and do nothing if none has been set.
		/// </summary>
		public void OnSelectLeft()
		{
			if (_onSelectionChange != null)
			{
				_onSelectionChange.Invoke(-1);
			}
		}

		public void OnSelectRight()
		{
			if (_onSelectionChange != null)
			{
				_onSelectionChange.Invoke(1);
			}
		}

		/// <summary>
		/// Runs the purchase closure of the layout opened last.
		/// </summary>
		public void OnConfirm()
		{
			if (_onConfirm != null)
			{
				_onConfirm.Invoke();
			}
		}
	}
}
