/*
 * Drives one player's lobby panel. It shows or hides button groups, banners and icon sets, and
 * writes title and selection text, optionally through a LocalizedText id. When its Btn methods are
 * called, it raises the matching public button actions. Animations run through two Animators whose
 * AnimatorEventReceiver events, subscribed in Awake, end in _OnPopAnim and _OnBannerAnim. The
 * Move, Pop and Hoist methods set a trigger, store one completion callback in a private event and
 * raise a busy flag; the handlers clear the flag and run the stored callback when the matching
 * event name arrives.
 */
using System;
using System.Collections.Generic;
using Rewired;
using TalviNix.Input;
using TalviNix.StatsAndAwards;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.Utils {
	/// <summary>
	/// This panel is a playerpad UI display for the lobby.
	/// It displays the player's title, avatar name and selection information.
	/// </summary>
	public class UILobbyDisplayPanel : MonoBehaviour, IColorable {
		/// <summary>
		/// Public callbacks invoked by the BtnAction methods at the end of the class; each is
		/// checked for null, so an unassigned action makes its button do nothing.
		/// </summary>
		public Action OnSubmitPressed;
		public Action OnReadyPressed;
		public Action OnBackPressed;
		public Action OnLeftPressed;
		public Action OnRightPressed;
		public Action OnEmotePressed;


		/// <summary>
		/// Last position requested through HoistTheBanner; read only by its safe check, to skip a
		/// move to where the banner already is.
		/// </summary>
		private BannerHoisting _bannerPos;

		[SerializeField] private CanvasGroup _cvsGroup;

		[Header(" Buttons and Glyps")]
		[SerializeField] private List<Button> _mouseOnlyButtons;
		[SerializeField] private List<Button> _systemButtons;
		[SerializeField] private List<Button> _directionalButtons;
		[SerializeField] private List<Button> _emoteButtons;
		[SerializeField] private List<Button> _readyButtons;
		[SerializeField] private List<GlyphInputModeOverride> _inputModeOverrides;


		[Header("Text References")]
		[SerializeField] private Text _playerTitle;
		[SerializeField] private TextMeshProUGUI _playerTitleTPro;
		[SerializeField] private Text _avatarName;
		[SerializeField] private TextMeshProUGUI _avatarNameTPro;
		[SerializeField] private Text _selectionDescription;
		[SerializeField] private TextMeshProUGUI _selectionDescriptionTPro;
		[SerializeField] private Text _selectionTitle;
		[SerializeField] private TextMeshProUGUI _selectionTitleTPro;
		
		[Header("Animators")]
		[SerializeField] private Animator _popIconAnim;
		[SerializeField] private Animator _bannerHoistingAnim;

		[Header("Prompts and name separator")]
		[SerializeField] private GameObject _bottonSection;
		[SerializeField] private GameObject _blackLargePanel;
		[SerializeField] private GameObject _blackSmallPanel;

		[Header("Icon References")]
		[SerializeField] private Image _rageIconSmall;
		[SerializeField] private Image _rageIconFillSmall;
		[SerializeField] private Image _rageIconBorderSmall;
		[SerializeField] private Image _characterIconSmall;
		[SerializeField] private Image _separatorImageSmall;

		
		[Header("Extra Content")] 
		public UILobbyDisplayStatsContent statsContentPrefab;
		public RectTransform statsContentParent;
		
		//icons for the animation
		[SerializeField] private Image _popImage;
		[SerializeField] private Image _popFill;
		[SerializeField] private Image _popBorder;

		/// <summary>
		/// Passed to SetText as the localization component; when one is null there, SetText looks a
		/// component up on the text object for that call only.
		/// </summary>
		private LocalizedText _playerTitle_loc;
		private LocalizedText _avatarName_loc;
		private LocalizedText _selectionDescription_loc;
		private LocalizedText _selectionTitle_loc;
		private LocalizedText _abilityTitle_loc;

		private LocalizedText _descPanTitle;
		private LocalizedText _descPanDesc;
		private LocalizedText _descPanLoc1;
		private LocalizedText _descPanLoc2;
		private LocalizedText _descPanLoc3;

		private Color _color;
		private Color _fillColor;

		/// <summary>
		/// Tint shared with the pop and rage fills: SetPopTricon and SetRageTricon read it at call
		/// time, while this setter repaints only the separator, the small rage fill and the name
		/// and selection-title texts.
		/// </summary>
		public Color ColorableColor {
			get {
				return _color;
			}
			set {
				_color = value;
				if (_separatorImageSmall != null) _separatorImageSmall.color = value;
				if (_rageIconFillSmall != null) _rageIconFillSmall.color = value;
				if (_avatarName != null) _avatarName.color = value;
				if (_selectionTitle != null) _selectionTitle.color = value;
				if (_avatarNameTPro != null) _avatarNameTPro.color = value;
				if (_selectionTitleTPro != null) _selectionTitleTPro.color = value;
			}
		}

		/// <summary>
		/// Set true by the three pop methods and false by the next event from the pop animator;
		/// nothing here blocks a new call while it is true.
		/// </summary>
		public bool IsPopAnimating {
			get;
			set;
		}

		public bool IsBannerAnimating {
			get;
			set;
		}

		/// <summary>
		/// One completion slot per animation and direction; each start method empties its pair
		/// before adding, so only the latest callback for that motion runs.
		/// </summary>
		private event Action _popEv;
		private event Action _leftEv;
		private event Action _rightEv;
		private event Action _popEv_b;
		private event Action _rightEv_b;
		private event Action _leftEv_b;
		private event Action _bannerEv_up;
		private event Action _bannerEv_mid;
		private event Action _bannerEv_low;

		/// <summary>
		/// Starts the panel blank, with empty texts and hidden icons and panels. The
		/// AnimatorEventReceiver lookups need that component on each assigned Animator, or the
		/// subscription throws.
		/// </summary>
		private void Awake() {
			SetAvatarName(String.Empty);
			SetPlayerTitle(String.Empty);
			SetSelectionDescription(String.Empty);
			SetSelectionTitle(String.Empty);
			SetRageTricon(null, null, null, Color.white);
			SetPopTricon(null, null, null, Color.white);
			SetCharacterIcon(null);
			
			if (_bottonSection != null) {
				_bottonSection.gameObject.SetActive(false);
			}

			if (_blackLargePanel != null) {
				_blackLargePanel.gameObject.SetActive(false);
			}
			
			if (_blackSmallPanel != null) {
				_blackSmallPanel.gameObject.SetActive(false);
			}

			if (_popIconAnim) _popIconAnim.GetComponent<AnimatorEventReceiver>().OnAnimatorEvent += _OnPopAnim;
			if (_bannerHoistingAnim) _bannerHoistingAnim.GetComponent<AnimatorEventReceiver>().OnAnimatorEvent += _OnBannerAnim;

			// The template stays hidden; AddScoreContent activates each copy it makes.
			if (statsContentPrefab) {
				statsContentPrefab.gameObject.SetActive(false);
			}
		}
		
		//MAIN INTERFACE

		/// <summary>Hide or show the UI panel</summary>
		public void SetAlpha(float alpha) {
			if (_cvsGroup) {
				_cvsGroup.alpha = alpha;
			}
		}

		public void ShowMouseOnlyButtons(bool enable) {
			foreach (var btn in _mouseOnlyButtons) {
				btn.gameObject.SetActive(enable);
			}
		}

		public void ShowEmoteButtons(bool enable) {
			foreach (var btn in _emoteButtons) {
				btn.gameObject.SetActive(enable);
			}
		}

		public void ShowReadyButtons(bool enable) {
			foreach (var btn in _readyButtons) {
				btn.gameObject.SetActive(enable);
			}
		}

		public void ShowDirectionalButtons(bool enable) {
			foreach (var btn in _directionalButtons) {
				btn.gameObject.SetActive(enable);
			}
		}

		/// <summary>
		/// Keeps the directional buttons visible but toggles whether they respond, unlike
		/// ShowDirectionalButtons, which hides them.
		/// </summary>
		public void EnableDirectionalButtons(bool enable) {
			foreach (var btn in _directionalButtons) {
				btn.interactable = enable;
			}
		}


		public void ShowSystemButtons(bool enable) {
			foreach (var btn in _systemButtons) {
				btn.gameObject.SetActive(enable);
			}
		}
		
		public void ShowBottomInfo(bool enable) {
			if (_bottonSection != null) {
				_bottonSection.gameObject.SetActive(enable);
			}
		}

		public void ShowSmallBanner(bool enable) {
			if (_blackSmallPanel != null) {
				_blackSmallPanel.gameObject.SetActive(enable);
			}
		}
		
		public void ShowLargeBanner(bool enable) {
			if (_blackLargePanel != null) {
				_blackLargePanel.gameObject.SetActive(enable);
			}
		}

		/// <summary>
		/// A null player leaves the glyph overrides on their previous player.
		/// </summary>
		public void SetInputPlayer(Player player) {
			if (player == null) return;
			foreach (var overrideMode in _inputModeOverrides) {
				overrideMode.SetPlayer(player);
			}
		}

		/// <summary>
		/// Both slots of the pair are cleared, so a pending callback from an earlier forward or
		/// backward call cannot fire when this motion ends.
		/// </summary>
		public void MovePopToRage(Action onCompletion, PopDirection popDirection = PopDirection.FORWARD) {
			_rightEv_b = null;
			_rightEv = null;
			if (popDirection == PopDirection.BACKWARD) {
				if (_popIconAnim) _popIconAnim.SetTrigger("Right_Back");
				_rightEv_b += onCompletion;
			}else {
				if (_popIconAnim) _popIconAnim.SetTrigger("Right");
				_rightEv += onCompletion;
			}
			this.IsPopAnimating = true;
		}
		
		public void MovePopToAbility(Action onCompletion, PopDirection popDirection = PopDirection.FORWARD) {
			_leftEv_b = null;
			_leftEv = null;
			if (popDirection == PopDirection.BACKWARD) {
				if (_popIconAnim) _popIconAnim.SetTrigger("Left_Back");
				_leftEv_b += onCompletion;
			}else {
				if (_popIconAnim) _popIconAnim.SetTrigger("Left");
				_leftEv += onCompletion;
			}
			this.IsPopAnimating = true;
		}
		
		public void PopBigTricon(Action onCompletion, PopDirection popDirection = PopDirection.FORWARD) {
			_popEv_b = null;
			_popEv = null;
			if (popDirection == PopDirection.BACKWARD) {
				if (_popIconAnim) _popIconAnim.SetTrigger("Pop_Back");
				_popEv_b += onCompletion;
			}else {
				if (_popIconAnim) _popIconAnim.SetTrigger("Pop");
				_popEv += onCompletion;
			}
			this.IsPopAnimating = true;
		}

		/// <summary>
		/// IsPopAnimating drops to false before the name is checked, so even an unmatched event
		/// name ends the busy state. A matched name runs only the slot for that motion and
		/// direction.
		/// </summary>
		private void _OnPopAnim(string evName) {
			IsPopAnimating = false;
			if (evName.Equals("LeftMotionEnded_Back")) {
				if (_leftEv_b != null) _leftEv_b();
				return;
			}
			if (evName.Equals("RightMotionEnded_Back")) {
				if (_rightEv_b != null) _rightEv_b();
				return;
			}
			if (evName.Equals("PopMotionEnded_Back")) {
				if (_popEv_b != null) _popEv_b();
				return;
			}
			if (evName.Equals("LeftMotionEnded")) {
				if (_leftEv != null) _leftEv();
				return;
			}
			if (evName.Equals("RightMotionEnded")) {
				if (_rightEv != null) _rightEv();
				return;
			}
			if (evName.Equals("PopMotionEnded")) {
				if (_popEv != null) _popEv();
				return;
			}
		}

		/// <summary>
		/// With safe set and the same position as last time, the callback runs at once and pending
		/// triggers are reset so the animator does not move again. Otherwise the position is
		/// recorded, all three slots are emptied and only the matching trigger is set. A position
		/// outside the three cases sets no trigger but still raises IsBannerAnimating.
		/// </summary>
		public void HoistTheBanner(Action onCompletion, BannerHoisting hoistPosition, bool safe = false) {
			if (_bannerHoistingAnim == null) return;
			if (safe && _bannerPos == hoistPosition) {
				if (onCompletion != null) onCompletion();
				_bannerHoistingAnim.ResetTrigger("GoHigh");
				_bannerHoistingAnim.ResetTrigger("GoMid");
				_bannerHoistingAnim.ResetTrigger("GoLow");
				return;
			}
			_bannerPos = hoistPosition;
			_bannerEv_up = null;
			_bannerEv_mid = null;
			_bannerEv_low = null;
			switch (hoistPosition) {
				case BannerHoisting.UPPEST: {
					_bannerHoistingAnim.SetTrigger("GoHigh");
					_bannerEv_up += onCompletion;
					break;
				}
				case BannerHoisting.MIDDLE: {
					_bannerHoistingAnim.SetTrigger("GoMid");
					_bannerEv_mid += onCompletion;
					break;
				}
				case BannerHoisting.LOWEST: {
					_bannerHoistingAnim.SetTrigger("GoLow");
					_bannerEv_low += onCompletion;
					break;
				}
			}
			IsBannerAnimating = true;
		}

		/// <summary>
		/// Unlike the pop handler, this clears the busy flag only for the three known event names,
		/// and only after the callback has run.
		/// </summary>
		private void _OnBannerAnim(string evName) {
			if (evName.Equals("Hoisted_Up")) {
				if (_bannerEv_up != null) _bannerEv_up();
				IsBannerAnimating = false;
				return;
			}
			if (evName.Equals("Hoisted_Mid")) {
				if (_bannerEv_mid != null) _bannerEv_mid();
				IsBannerAnimating = false;
				return;
			}
			if (evName.Equals("Hoisted_Down")) {
				if (_bannerEv_low != null) _bannerEv_low();
				IsBannerAnimating = false;
			}
		}

		/// <summary>
		/// Each part is shown only when its sprite is given: the icon takes iconColor, the fill
		/// takes ColorableColor and the border stays white. Hidden parts are reset to white.
		/// </summary>
		public void SetPopTricon(Sprite icon, Sprite colorFill, Sprite border, Color iconColor) {
			if (_popImage != null) {
				if (icon != null) {
					_popImage.enabled = true;
					_popImage.sprite = icon;
					_popImage.color = iconColor;
				}else {
					_popImage.enabled = false;
					_popImage.color = Color.white;
				}
			}
			
			if (_popFill != null) {
				if (colorFill != null) {
					_popFill.enabled = true;
					_popFill.sprite = colorFill;
					_popFill.color = this.ColorableColor;
				}else {
					_popFill.enabled = false;
					_popFill.color = Color.white;
				}
			}
			
			if (_popBorder != null) {
				if (border != null) {
					_popBorder.enabled = true;
					_popBorder.sprite = border;
					_popBorder.color = Color.white;
				}else {
					_popBorder.enabled = false;
					_popBorder.color = Color.white;
				}
			}
		}

		/// <summary>
		/// Visibility of all three parts follows icon alone, so a non-null icon enables the fill
		/// and border even when their sprites are null.
		/// </summary>
		public void SetRageTricon(Sprite icon, Sprite colorFill, Sprite border, Color iconColor) {

			if (_rageIconSmall != null) {
				if (icon != null) {
					_rageIconSmall.enabled = true;
					_rageIconSmall.sprite = icon;
					_rageIconSmall.color = iconColor;
				}else {
					_rageIconSmall.enabled = false;
					_rageIconSmall.color = Color.white;
				}
			}
			
			if (_rageIconFillSmall != null) {
				if (icon != null) {
					_rageIconFillSmall.enabled = true;
					_rageIconFillSmall.sprite = colorFill;
					_rageIconFillSmall.color = this.ColorableColor;
				}else {
					_rageIconFillSmall.enabled = false;
					_rageIconFillSmall.color = Color.white;
				}
			}
			
			if (_rageIconBorderSmall != null) {
				if (icon != null) {
					_rageIconBorderSmall.enabled = true;
					_rageIconBorderSmall.sprite = border;
					_rageIconBorderSmall.color = Color.white;
				}else {
					_rageIconBorderSmall.enabled = false;
					_rageIconBorderSmall.color = Color.white;
				}
			}
		}

		public void SetCharacterIcon(Sprite sprite) {
			if (_characterIconSmall == null) return;
			if (sprite != null) {
				_characterIconSmall.enabled = true;
				_characterIconSmall.sprite = sprite;
				_characterIconSmall.color = Color.white;
			}else {
				_characterIconSmall.enabled = false;
				_characterIconSmall.color = Color.white;
			}
		}

		/// <summary>
		/// Each call adds another row under statsContentParent; rows already there are kept.
		/// </summary>
		public void AddScoreContent(PlayerScoreData playerScoreData) {
			var content = Instantiate(statsContentPrefab, statsContentParent);
			content.gameObject.SetActive(true);
			content.SetContent(playerScoreData);
		}

		public void SetPlayerTitle(string text, bool localised = false) {
			SetText(text, _playerTitleTPro, _playerTitle_loc, localised);
		}

		public void SetAvatarName(string text, bool localised = false) {
			SetText(text, _avatarNameTPro, _avatarName_loc, localised);
		}

		public void SetSelectionDescription(string text, bool localised = false) {
			SetText(text, _selectionDescriptionTPro, _selectionDescription_loc, localised);
		}

		public void SetSelectionTitle(string text, bool localised = false) {
			SetText(text, _selectionTitleTPro, _selectionTitle_loc, localised);
		}

		/// <summary>
		/// Only the TextMeshPro target is written, and nothing changes when it is null. An empty
		/// string clears the text first, then is still applied as text or as a localization id.
		/// </summary>
		private void SetText(string textString, TextMeshProUGUI text, LocalizedText localizedText, bool tryToLocalise) {
			if (text == null) return;
			if (string.IsNullOrEmpty(textString)) {
				text.text = string.Empty;
			}

			// When localising, the id is handed to LocalizedText and Localize fills in the text;
			// without such a component, the raw string is shown instead.
			if (tryToLocalise) {
				if (localizedText == null) {
					localizedText = text.GetComponent<LocalizedText>();
				}

				if (localizedText == null) {
					text.text = textString;
					return;
				}

				localizedText.localizedStringID = textString;
				localizedText.Localize();
			}else {
				text.text = textString;
			}
		}
		
		#region button Actions
		/// <summary>
		/// Hooks for UI button events; each forwards to its matching public action.
		/// </summary>
		public void BtnActionLeft() {
			if (OnLeftPressed != null) {
				OnLeftPressed();
			}
		}
		
		public void BtnActionReady() {
			if (OnReadyPressed != null) {
				OnReadyPressed();
			}
		}

		public void BtnActionRight() {
			if (OnRightPressed != null) {
				OnRightPressed();
			}
		}

		public void BtnActionBack() {
			if (OnBackPressed != null) {
				OnBackPressed();
			}
		}

		public void BtnActionSubmit() {
			if (OnSubmitPressed != null) {
				OnSubmitPressed();
			}
		}
		
		public void BtnActionEmote() {
			if (OnEmotePressed != null) {
				OnEmotePressed();
			}
		}
		#endregion
	}
}
