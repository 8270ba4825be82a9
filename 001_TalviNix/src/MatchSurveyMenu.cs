/*
 * Runs a timed yes/no survey for each local player and submits the answers as JSON. Awake splits
 * surveyText into questions and builds one slot card and one result record per local player; Start
 * shows the first question. OnUpdate moves on questionWait after everyone has answered, or when
 * questionTime runs out. After the last question it waits closeTime, sends the JSON, unpauses,
 * re-enables the GlobalUI maps, hides and calls OnFinished. _slots and _survey.playerResults are
 * parallel lists indexed together.
 */
using System;
using System.Collections.Generic;
using TalviNix.Game;
using UnityEngine;
using Rewired;
using TalviNix.UI;
using UnityEngine.UI;

namespace TalviNix {
	public class MatchSurveyMenu : SimpleMenu<MatchSurveyMenu> {
		[Serializable]
		public class Survey {
			public List<PlayerSurveyResult> playerResults;
		}

		[Serializable]
		public class PlayerSurveyResult {
			public int playerId;
			public bool[] answers;
			public bool[] valid;
		}

		private class PlayerSlot {
			public GameObject slotCard;
			public Player player;
			public Image portrait;
			public Image background;
			public GameObject yes;
			public GameObject no;
			public bool answered;
		}

		#region Variables
		public TextAsset surveyText;

		public float questionWait = 0.5f;
		public float questionTime = 15f;

		public SoundManager.UIEvent assignEvent = SoundManager.UIEvent.Join;
		public float closeTime = 0.5f;

		public GameObject playerSlotCard;
		public Text questionText;

		public Image timerImage;

		public Image background;
		public Sprite[] questionBackdrops;

		private List<PlayerSlot> _slots = new List<PlayerSlot>();
		private List<string> _surveyQuestions = new List<string>();
		private Survey _survey;

		/// <summary>
		/// Starts at -1 so the first _NextQuestion shows question 0.
		/// </summary>
		private int _currentQuestion = -1;

		private bool _ended;

		private bool _waiting;
		/// <summary>
		/// One start time serves three timers in turn: the question timer, the post-answer wait and
		/// the close delay.
		/// </summary>
		private float _waitStartTime;

		private TweenAnimator _questionAnimator;

		public Action OnFinished;
		#endregion

		#region Installation
		protected override void Awake() {
			base.Awake();

			_survey = new Survey();
			_survey.playerResults = new List<PlayerSurveyResult>();

			_questionAnimator = questionText.GetComponent<TweenAnimator>();

			// Splitting on '\n' alone leaves any '\r' on each line, and a trailing newline adds an
			// empty final question.
			_surveyQuestions.AddRange(surveyText.text.Split('\n'));

			_UpdateSlots();
		}

		private void Start() {
			_NextQuestion();
		}
		#endregion

		#region Messages
		public override void OnActivate() {
			base.OnActivate();
			GameStateManager.Instance.IsPaused = true;
			ReInput.players.SystemPlayer.controllers.maps.SetMapsEnabled(false, "GlobalUI");
		}

		protected override void OnDestroy() {
			base.OnDestroy();
		}
		#endregion

		#region Helpers
		private void _UpdateSlots() {
			foreach(PlayerSlot ps in _slots) {
				// The template card serves as the first slot, so only clones are destroyed.
				if(ps.slotCard != playerSlotCard) {
					Destroy(ps.slotCard);
				}
			}

			_slots.Clear();
			_survey.playerResults.Clear();

			GameObject slotCardInstance = playerSlotCard;

			// Only local players get slots. The first uses the template card and later ones are
			// cloned under the same parent. With no local players, OnUpdate always returns early
			// and the survey never finishes.
			for(int i = 0; i < GameManagers.Room.GetPlayerCount(true); ++i) {
				IGameRoomPlayer playerFromSlot = GameManagers.Room.GetPlayer(i);

				if(GameManagers.Room.IsLocal(playerFromSlot)) {
					if(slotCardInstance == null) {
						slotCardInstance = Instantiate(playerSlotCard, playerSlotCard.transform.parent);
					}

					Player rewiredPlayer = ReInput.players.GetPlayer(playerFromSlot.Description.localId);

					PlayerSlot ps = new PlayerSlot();
					ps.slotCard = slotCardInstance;
					ps.player = rewiredPlayer;
					ps.answered = false;

					_slots.Add(ps);

					PlayerSurveyResult pr = new PlayerSurveyResult();
					pr.playerId = playerFromSlot.SlotId;
					pr.answers = new bool[_surveyQuestions.Count];
					pr.valid = new bool[_surveyQuestions.Count];

					_survey.playerResults.Add(pr);

					IPlayerCharacter pc = GameManagers.Characters.GetPlayerCharacter(playerFromSlot);
					// The portrait is set only when a character exists, so ps.portrait may stay
					// null.
					if(pc != null) {
						ps.portrait = slotCardInstance.transform.Find("Avatar").GetComponent<Image>();
						ps.portrait.sprite = pc.Parameters.portrait;
					}

					ps.background = slotCardInstance.transform.Find("Background").GetComponent<Image>();
					ps.background.color = playerFromSlot.Description.color;
					ps.yes = slotCardInstance.transform.Find("Yes").gameObject;
					ps.no = slotCardInstance.transform.Find("No").gameObject;

					ps.yes.SetActive(false);
					ps.no.SetActive(false);

					// Nulling the card forces the next local player to get a clone.
					slotCardInstance = null;
				}
			}
		}

		private void _NextQuestion() {
			_currentQuestion++;

			_waitStartTime = Time.unscaledTime;
			_waiting = false;


			// Past the last question, the closing text is shown and the close delay runs from the
			// time just stored.
			if(_currentQuestion == _surveyQuestions.Count) {
				questionText.text = "Thank you!";
				_ended = true;
				return;
			}

			if(background) {
				// When a background is assigned, questionBackdrops needs a sprite for every
				// question index.
				background.sprite = questionBackdrops[_currentQuestion];
			}

			questionText.text = _surveyQuestions[_currentQuestion];

			foreach(PlayerSlot ps in _slots) {
				ps.yes.SetActive(false);
				ps.no.SetActive(false);
				ps.answered = false;
			}

			if(_questionAnimator) {
				_questionAnimator.Play(false);
			}
		}

		protected override void OnUpdate() {
			base.OnUpdate();

			if(_slots.Count == 0) {
				return;
			}

			if(_ended) {
				if(Time.unscaledTime - _waitStartTime > closeTime) {
					if(DatabaseManager.Instance) {
						DatabaseManager.Instance.AddSurveyResult(JsonUtility.ToJson(_survey, false));
					}

					GameStateManager.Instance.IsPaused = false;
					ReInput.players.SystemPlayer.controllers.maps.SetMapsEnabled(true, "GlobalUI");

					SimpleMenu<MatchSurveyMenu>.Hide();

					if(OnFinished != null) {
						OnFinished();
					}
				}
				return;
			}

			if(_waiting) {
				if(Time.unscaledTime - _waitStartTime > questionWait) {
					_NextQuestion();
				}
			} else {
				// Elapsed share of the question time: 7.5 s of 15 s gives a 0.5 timer fill. On
				// timeout the next question is shown, and unanswered players keep valid false for
				// the old one.
				float timeFactor = (Time.unscaledTime - _waitStartTime) / questionTime;

				if(timeFactor >= 1f) {
					_NextQuestion();
				}

				timerImage.fillAmount = timeFactor;

				int questionAnsweredCount = 0;
				for(int i = 0; i < _slots.Count; ++i) {
					PlayerSlot ps = _slots[i];
					PlayerSurveyResult pr = _survey.playerResults[i];

					if(!ps.answered) {
						// "UIPlayerActionBack" records yes and "UIPlayerAction" records no. Back
						// is checked first, so pressing both in one frame counts as yes.
						if(ps.player.GetButtonDown("UIPlayerActionBack")) {
							ps.answered = true;
							ps.yes.SetActive(true);

							pr.valid[_currentQuestion] = true;
							pr.answers[_currentQuestion] = true;
							SoundManager.Play(assignEvent);
						} else if(ps.player.GetButtonDown("UIPlayerAction")) {
							ps.answered = true;
							ps.no.SetActive(true);

							pr.valid[_currentQuestion] = true;
							pr.answers[_currentQuestion] = false;
							SoundManager.Play(assignEvent);
						}
					}

					if(ps.answered) {
						questionAnsweredCount++;
					}
				}

				// Once every slot has answered, the pause of questionWait starts before the next
				// question.
				if(questionAnsweredCount == _slots.Count) {
					_waiting = true;
					_waitStartTime = Time.unscaledTime;
				}
			}
		}
		#endregion
	}
}
