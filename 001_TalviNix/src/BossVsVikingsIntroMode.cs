/*
 * Runs a single-player intro campaign match between one boss faction and hero players by driving
 * the match state machine through its states together with a chain of story sequences. Start
 * registers the allowed transitions and enters SETUP, where the sequence chain starts playing. A
 * human player becoming ready selects map 0, which leads to LOAD, then INIT (cameras, HUD,
 * characters), then READY, COUNTDOWN and PLAY. The boss dying, or every hero dying with the shared
 * life pool empty, stops the match. _EndGame then plays END sequences and any loot cutscene, loads
 * the story scene after a boss win, and hands control to the mode-launch state; RESET clears
 * per-match state and returns to SETUP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalviNix.Assets;
using TalviNix.DevCon;
using TalviNix.Game;
using TalviNix.Inventory;
using TalviNix.UI;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
	public class BossVsVikingsIntroMode : MatchMode, IMatchVersusBoss, TalviNix.Progression.ICampaignMode, IThirdPersonViewMode, TalviNix.Progression.ILearningMode, ISinglePlayerMode
	{

		#region Local fields and properties

		/// <summary>
		/// Shared respawn budget for all heroes: CanRequestRespawn and Respawn need it above zero,
		/// and PlayerKilled only lets the boss win once it is exactly zero.
		/// </summary>
		int _lifePoolCount;

		/// <summary>
		/// Only reset to false here, in _OnMatchInit.
		/// </summary>
		public bool isBossUpgraded;

		[Header("Additional settings")]
		public float endGamePreClearDelay = 4f;
		List<GameRoom.PlayerSlot> _vikingSlots = new List<GameRoom.PlayerSlot>();

		/// <summary>
		/// Team numbers returned by GetWinningTeam for a boss win and a hero win.
		/// </summary>
		public int bossTeam = 1;
		public int vikingsTeam = 2;

		/// <summary>
		/// Scene loaded by _EndGame after a boss win, before the mode-launch state is activated.
		/// </summary>
		public string storyScene = "StoryScene";

		/// <summary>
		/// Taken from the same GameObject in Awake. _activeSequence follows OnPlaySequence and
		/// becomes null when the chain finishes; _OnMatchInit, _StartChapterMatch and _StopMatch
		/// dereference it, so a sequence must be playing by then.
		/// </summary>
		GameSequenceChain _sequenceChain;
		GameSequence _activeSequence;
		CharacterCollection _characterCollection;

		/// <summary>
		/// Created in _EndGame only when items were collected and a loot cinematic asset exists;
		/// set to null on RESET.
		/// </summary>
		LootCutscene _lootCutscene;
		/// <summary>
		/// Added at runtime in Awake. It collects the items the active sequence's ItemDispatcher
		/// hands out on a hero win, and _EndGame passes them to the loot cutscene.
		/// </summary>
		ItemDispatchListener _itemsListener;

		/// <summary>
		/// True only until the first SETUP. That first SETUP starts the chain at the campaign's
		/// current chapter; later SETUPs restart it at the chain's own current index.
		/// </summary>
		bool _resumeFromProgression = true;

		/// <summary>
		/// Hero spawn points sorted by descending x in _StartChapterMatch. The offset, together
		/// with _spawnDirection, spreads start positions outward from the middle entry.
		/// </summary>
		protected List<SpawnPoint> _heroSpawnPoints;
		protected int _heroSpawnPointOffset;
		protected bool _thirdPersonCompatible;
		#endregion

		#region Mode events and properties
		/// <summary>
		/// Mode event ids, sent through _modeEventsChannel and handled in _OnModeEvent and
		/// GetEventData.
		/// </summary>
		public const int e_lifePoolCount = 1;
		public const int e_matchResult = 2;
		public const int e_mapOptions = 3;
		public const int e_bossKiller = 4;

		/// <summary>
		/// The setter clamps to zero, so assigning -1 stores 0. Every set, including the ones made
		/// by _OnModeEvent, broadcasts the new value under BossVsVikingsMode's event id.
		/// </summary>
		public int LifePoolCount
		{
			get { return _lifePoolCount; }
			set
			{
				_lifePoolCount = UnityEngine.Mathf.Max(0, value);
				GameManagers.Events.Trigger(BossVsVikingsMode.c_lifePoolCount, new IntEventData(_lifePoolCount));
			}
		}

		/// <summary>
		/// Derived rather than stored: on a hero win it is the local human player, and otherwise it
		/// is null. The setter discards its value, so assigning it changes nothing.
		/// </summary>
		public IGameRoomPlayer BossKiller
		{
			get
			{
				if (_result == MatchResult.HERO_WIN)
				{
					return GameManagers.Room.FindLocalPlayer(p => p.IsHuman());
				}
				return null;
			}
			set
			{
			}
		}

		/// <summary>
		/// True exactly when the heroes won and a local human player can be found.
		/// </summary>
		public bool UpgradedBoss
		{
			get { return BossKiller != null; }
		}
		#endregion

		#region Monobehaviour

		/// <summary>
		/// Hooks the sequence chain events before any sequence plays, so _activeSequence is tracked
		/// from the first sequence on.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			_characterCollection = GetComponent<CharacterCollection>();
			_sequenceChain = GetComponent<GameSequenceChain>();
			_sequenceChain.OnPlaySequence += _OnPlaySequence;
			_sequenceChain.OnChainFinished += _OnChainFinished;
			_itemsListener = gameObject.AddComponent<ItemDispatchListener>();
			DevConsole.Instance.RegisterProvider(this);
		}

		/// <summary>
		/// SETUP may move to VOTE or LOAD. LOAD→INIT and INIT→READY are registered through
		/// AddTransition and are advanced later by NextState calls. Only the master listens to
		/// countdown ticks, so only the master moves COUNTDOWN to PLAY. The state-change handler is
		/// subscribed before SetState, so the initial SETUP reaches _OnMatchSetup.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			_manager.AddValidTransitions(MatchManager.State.SETUP, MatchManager.State.VOTE, MatchManager.State.LOAD);
			_manager.AddTransition(MatchManager.State.LOAD, MatchManager.State.INIT);
			_manager.AddTransition(MatchManager.State.INIT, MatchManager.State.READY);

			_manager.OnStateChanged += _OnMatchStateChange;
			_manager.AddMapSelectCallback(_OnMapSelected);

			if (_manager.IsMaster())
			{
				_manager.Timer.OnSecondsTickCountdown += _OnTimerTick;
			}

			_manager.SetState(MatchManager.State.SETUP);
		}

		/// <summary>
		/// Undoes the console provider registration made in Awake.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			DevConsole.Instance.UnregisterProvider(this);
		}

		#endregion

		#region Public API

		public bool CanSkip()
		{
			return _sequenceChain.CanSkip();
		}

		/// <summary>
		/// Any result other than HERO_WIN or BOSS_WIN, such as NONE, gives team 0.
		/// </summary>
		public override int GetWinningTeam()
		{
			switch (_result)
			{
				case MatchResult.HERO_WIN:
					return vikingsTeam;
				case MatchResult.BOSS_WIN:
					return bossTeam;
			}

			return 0;
		}

		/// <summary>
		/// Hints are not tracked in this mode: nothing is ever cleared, and ClearHint does nothing.
		/// </summary>
		public bool IsHintCleared(int declaredHintId)
		{
			return false;
		}

		public void ClearHint(int declaredHintId)
		{
		}

		public int GetClearedHintsCount()
		{
			return 0;
		}

		#endregion

		#region Spawning

		/// <summary>
		/// A null player gets a null spawn point; otherwise the mode-specific picker decides.
		/// </summary>
		public override SpawnPoint GetStartSpawnPoint(PlayerEntity player)
		{
			if (player == null) return null;

			return _GetStartSpawnPoint_Match(player);
		}

		public override SpawnPoint GetSpawnPoint(PlayerEntity player)
		{
			if (player == null) return null;

			return _GetSpawnPoint_Match(player);
		}

		/// <summary>
		/// For heroes, center is Count/2 and picks alternate around it. With 5 sorted points,
		/// direction starts at -1 and offset at 0, so the picks go to indices 2, 3, 1, 4, 0; the
		/// offset grows each time the direction flips back to positive. Other factions get a random
		/// point of their own faction.
		/// </summary>
		public SpawnPoint _GetStartSpawnPoint_Match(PlayerEntity player)
		{
			var pickerFaction = player.character.RoomPlayer.Faction;
			if (pickerFaction == PlayerFaction.HERO)
			{
				var center = _heroSpawnPoints.Count / 2;
				var selectedSpawnPoint = _heroSpawnPoints[center + _spawnDirection * _heroSpawnPointOffset];
				_spawnDirection = -_spawnDirection;
				if (_spawnDirection > 0)
				{
					_heroSpawnPointOffset++;
				}
				return selectedSpawnPoint;
			}

			return GetRandomSpawnPoint(player.character.RoomPlayer.Faction);
		}

		/// <summary>
		/// The boss respawns through the start-point logic, which gives it a random boss point. A
		/// hero uses a point looked up around the boss's current position with the bounds 25 and
		/// float.MaxValue while a boss avatar exists, and a random hero point otherwise.
		/// </summary>
		public SpawnPoint _GetSpawnPoint_Match(PlayerEntity player)
		{
			var pickerFaction = player.character.RoomPlayer.Faction;

			if (pickerFaction == PlayerFaction.BOSS)
			{
				return _GetStartSpawnPoint_Match(player);
			}

			if (pickerFaction == PlayerFaction.HERO)
			{
				if (BossAvatar.instance)
				{
					return GetSpawnPoint(PlayerFaction.HERO, BossAvatar.instance.transform.position, 25f, float.MaxValue);
				}
				else
				{
					return GetRandomSpawnPoint(PlayerFaction.HERO);
				}
			}

			return base.GetSpawnPoint(player);
		}

		/// <summary>
		/// The boss never respawns. A hero may request a respawn only while Dead and while the life
		/// pool is above zero.
		/// </summary>
		public override bool CanRequestRespawn(AvatarState playerState)
		{
			if (playerState == null) return false;

			if (playerState.player.character.RoomPlayer.Faction == PlayerFaction.BOSS) return false;

			if (playerState.CurrentState == AvatarState.State.Dead && _lifePoolCount > 0)
			{
				return true;
			}

			return false;
		}

		#endregion

		#region Gameplay
		/// <summary>
		/// Starts at -1 and flips on every hero start pick; _StartChapterMatch resets it for each
		/// chapter.
		/// </summary>
		protected int _spawnDirection = -1;

		/// <summary>
		/// A boss death always ends the match as a hero win. A hero death ends it as a boss win
		/// only when the pool is already zero and no hero in allHeroPlayers is still Alive; every
		/// entry is cast to HeroPlayer.
		/// </summary>
		public override void PlayerKilled(AvatarState playerState)
		{
			base.PlayerKilled(playerState);

			switch (playerState.player.character.RoomPlayer.Faction)
			{
				case PlayerFaction.BOSS:
					_StopMatch(MatchResult.HERO_WIN);
					break;
				case PlayerFaction.HERO:
					if (_lifePoolCount == 0)
					{
						var heroesAlive = false;

						foreach (var player in PlayerEntity.allHeroPlayers)
						{
							if (((HeroPlayer)player).avatarState.CurrentState == AvatarState.State.Alive)
							{
								heroesAlive = true;
								break;
							}
						}

						if (!heroesAlive)
						{
							_StopMatch(MatchResult.BOSS_WIN);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Unless force is set, the pool is not decremented here. The mode event carries count-1 (a
		/// pool of 2 sends 1), and _OnModeEvent applies it through LifePoolCount. A forced respawn
		/// skips both the pool check and the cost. Respawned heroes get temporary invulnerability.
		/// </summary>
		public override bool Respawn(AvatarState playerState, bool force = false, float hpRatio = 1f)
		{
			if (playerState.player.character.RoomPlayer.Faction == PlayerFaction.BOSS) return false;

			if (playerState.CurrentState != AvatarState.State.Dead) return false;

			if (!force)
			{
				if (_lifePoolCount <= 0) return false;

				_modeEventsChannel.TriggerEvent(e_lifePoolCount, new IntEventData(_lifePoolCount - 1));
			}

			playerState.Respawn(hpRatio);

			playerState.SetInvulnerabilityForTime(Parameters.heroRespawnInvincibilityTime);


			return true;
		}

		/// <summary>
		/// Pause the match and show a pause menu
		/// </summary>
		public override void PauseMatch()
		{
			SimpleMenu<MatchPauseMenu>.Show();
		}

		/// <summary>
		/// Pauses the match and shows evaluation
		/// </summary>
		public override void EndMatch(MatchResult result)
		{
			// Goes through _StopMatch, so a match already in END is left unchanged.
			_StopMatch(result);
		}

		/// <summary>
		/// Only the life pool count is exposed; every other id returns null.
		/// </summary>
		public override IEventData GetEventData(int eventId)
		{
			switch (eventId)
			{
				case e_lifePoolCount:
					return new IntEventData(LifePoolCount);
			}

			return null;
		}

		#endregion

		#region Callbacks

		/// <summary>
		/// The map index is ignored. The coroutine enters LOAD on the next frame rather than inside
		/// the map-select callback.
		/// </summary>
		void _OnMapSelected(int mapIdx)
		{
			StartCoroutine(_StartMapSequence());
		}

		void _OnMatchStateChange(MatchManager.State state)
		{
			switch (state)
			{
				case MatchManager.State.SETUP:
					_OnMatchSetup();
					break;
				case MatchManager.State.LOAD:
					_OnMatchLoad();
					break;
				case MatchManager.State.INIT:
					_OnMatchInit();
					break;
				case MatchManager.State.WAIT:
					_OnMatchWait();
					break;
				case MatchManager.State.READY:
					_OnMatchReady();
					break;
				case MatchManager.State.COUNTDOWN:
					_OnMatchCountdown();
					break;
				case MatchManager.State.PLAY:
					_OnMatchStart();
					break;
				case MatchManager.State.VOTE:
				case MatchManager.State.PAUSE:
					break;
				case MatchManager.State.END:
					_OnMatchEnd();
					break;
				case MatchManager.State.RESET:
					_OnMatchReset();
					break;
			}
		}

		/// <summary>
		/// Subscribes to ready changes; _OnMatchReset unsubscribes before returning here, so only
		/// one subscription exists at a time. The chain is only restarted when it is not already
		/// playing.
		/// </summary>
		protected void _OnMatchSetup()
		{
			GameManagers.Room.OnPlayerReadyChange += _OnPlayerReadyChange;

			if (_sequenceChain.IsPlaying() == false)
			{
				if (_resumeFromProgression)
				{
					_sequenceChain.PlayIndex = GameManagers.Progression.Campaign.CurrentChapter;
					_resumeFromProgression = false;
				}
				else
				{
					_sequenceChain.PlayIndex = _sequenceChain.SequenceIndex;
				}

				_sequenceChain.Play();
			}
		}

		/// <summary>
		/// After a 0.5 s fade, MatchAssets are loaded, and _MatchAssetsLoaded activates the match
		/// game state.
		/// </summary>
		protected void _OnMatchLoad()
		{
			// load the match assets with a fade
			TalviNix.UI.FadeMenu<LoadingScreenMenu>.FadeIn(0.5f, null, () =>
			{
				assets.Load(_MatchAssetsLoaded, typeof(MatchAssets));
			});
		}

		/// <summary>
		/// Only the master drives the countdown.
		/// </summary>
		protected void _OnMatchCountdown()
		{
			if (!GameManagers.Match.IsMaster())
			{
				return;
			}

			StartCoroutine(_StartCountdown());
		}

		/// <summary>
		/// Clears the previous result and builds the match scene: one camera rig chosen by the
		/// third-person setting, then the HUD, FX manager, mixer snapshot and manifests. It refills
		/// the life pool, sets up scene actors and applies the active sequence's object filters,
		/// then _StartChapterMatch spawns characters and advances the state.
		/// </summary>
		protected void _OnMatchInit()
		{
			// stop the timer at first
			GameManagers.Match.Timer.StopCountdown();
			_result = MatchResult.NONE;

			// set up upgraded boss flag
			isBossUpgraded = false;

			// determine usage of third person view
			_DecideThirdPersonCompatibility();

			var matchAssets = assets.Get<MatchAssets>();
			if (matchAssets)
			{
				if (IsUsingThirdPersonView())
				{
					if (matchAssets.alternateCameraRig != null && matchAssets.alternateCameraRig.@object)
					{
						// instantiate the alternate camera rig
						Instantiate(matchAssets.alternateCameraRig.@object);
					}
				}
				else
				{
					// if a camera is available instantiate it first
					if (matchAssets.cameraRig != null && matchAssets.cameraRig.@object)
					{
						// instantiate the camera rig
						Instantiate(matchAssets.cameraRig.@object);
					}
				}
				
				// if there is a HUD in the collection
				if (matchAssets.hudManager)
				{
					// instantiate the match HUD
					Instantiate(matchAssets.hudManager);
				}

				// if there is a FX Manager in the collection
				if (matchAssets.fxManager)
				{
					// instantiate the match FX Manager
					Instantiate(matchAssets.fxManager);
				}

				// transition a possible audio mixer
				if (matchAssets.mixerSnapshot)
				{
					matchAssets.mixerSnapshot.TransitionTo(1.0f);
				}

				// register all manifests available in the collection
				matchAssets.manifests.RegisterAll();

				if (MapManager != null && MapManager.Assets != null)
				{
					MapManager.Assets.manifests.Register<FxManifest>();
				}
			}

			LifePoolCount = Parameters.heroLifePoolCount;

			GameManagers.Actors.SetupSceneActors();

			foreach (var filter in _activeSequence.GetComponents<GameObjectsFilter>())
			{
				filter.Apply();
			}

			// initiate match progress
			StartCoroutine(_StartChapterMatch());
		}

		public bool IsUsingThirdPersonView()
		{
			return _thirdPersonCompatible;
		}

		/// <summary>
		/// Mirrors the player's single-player third-person preference; _OnMatchInit reads it to
		/// pick the camera rig.
		/// </summary>
		void _DecideThirdPersonCompatibility()
		{
			if (GameManagers.Platform.GameSettings.preferThirdPersonSinglePlayer.Value)
			{
				_thirdPersonCompatible = true;
				return;
			}
			_thirdPersonCompatible = false;
		}

		/// <summary>
		/// Refills the shared life pool from Parameters.
		/// </summary>
		protected void _OnMatchWait()
		{
			LifePoolCount = Parameters.heroLifePoolCount;
		}

		/// <summary>
		/// READY has no work of its own and goes straight to COUNTDOWN.
		/// </summary>
		protected void _OnMatchReady()
		{
			// change match state
			_manager.SetState(MatchManager.State.COUNTDOWN);
		}

		/// <summary>
		/// The stopwatch started here is paused and reset by the master on RESET.
		/// </summary>
		protected void _OnMatchStart()
		{
			GameManagers.Match.Timer.StartStopwatch();
		}

		protected void _OnMatchEnd()
		{
			// start the game ending sequence
			StartCoroutine(_EndGame());
		}

		/// <summary>
		/// Clears the per-match spawn points, state sequences and loot cutscene, stops the master's
		/// timers, and resets the FX and entity id counters and the object library. Returning to
		/// SETUP re-runs _OnMatchSetup, which subscribes to ready changes again.
		/// </summary>
		protected void _OnMatchReset()
		{
			// clear the match spawn points
			if (_spawnPoints != null)
			{
				_spawnPoints.Clear();
			}

			// clear the sequences
			if (_stateSequences != null)
			{
				_stateSequences.Clear();
			}

			// release the loot cutscene
			_lootCutscene = null;

			// unsubscribe from room events
			GameManagers.Room.OnPlayerReadyChange -= _OnPlayerReadyChange;

			// reset some match things
			if (GameManagers.Match.IsMaster())
			{
				GameManagers.Match.Timer.StopCountdown();
				GameManagers.Match.Timer.PauseStopwatch();
				GameManagers.Match.Timer.ResetStopwatch();
			}

			// reset the actor fx timeline so cached fx will live along scenes
			GameFxManager.ResetIds();
			EntityIdentity.ResetIds();

			GameObjectsLibrary.Clear();

			// reset to setup when done
			_manager.SetState(MatchManager.State.SETUP);
		}

		/// <summary>
		/// Only the master is subscribed. A tick reaching exactly zero moves COUNTDOWN to PLAY; in
		/// any other state it does nothing.
		/// </summary>
		void _OnTimerTick(float time)
		{
			if (time == 0f)
			{
				// time is up
				MatchManager.State state = _manager.GetState();
				switch (state)
				{
					case MatchManager.State.SETUP:
					case MatchManager.State.VOTE:
						break;
					case MatchManager.State.COUNTDOWN:
						_manager.SetState(MatchManager.State.PLAY);
						break;
				}
			}
		}

		/// <summary>
		/// A non-bot player becoming ready during SETUP selects map 0, which reaches _OnMapSelected
		/// through the map-select callback. Bots and un-ready changes are ignored.
		/// </summary>
		void _OnPlayerReadyChange(IGameRoomPlayer p)
		{
			if (!p.IsReady) return;

			if (_manager.GetState() == MatchManager.State.SETUP && (!p.IsBot()))
			{
				_manager.SelectMap(0);
			}
		}

		/// <summary>
		/// Events from any other chain are ignored.
		/// </summary>
		void _OnPlaySequence(GameSequenceChain chain, GameSequence sequence)
		{
			if (chain == _sequenceChain)
			{
				_activeSequence = sequence;
			}
		}

		/// <summary>
		/// When the whole chain has played, the mode leaves to the main menu.
		/// </summary>
		void _OnChainFinished()
		{
			_activeSequence = null;

			// go straight back to the main menu
			GameState<GameStateMenu>.Activate();
		}
		#endregion

		#region Coroutines

		/// <summary>
		/// The negated comparison sorts hero spawn points by descending x, and resetting the offset
		/// and direction makes each chapter's first hero pick the middle point. Only an exact
		/// MatchSequence spawns new characters; any other sequence type joins the existing ones.
		/// Once they are ready, NextState advances INIT to READY.
		/// </summary>
		IEnumerator _StartChapterMatch()
		{
			_heroSpawnPoints = GetSpawnPoints(PlayerFaction.HERO, false);
			_heroSpawnPoints.Sort((x, y) => -x.transform.position.x.CompareTo(y.transform.position.x));
			_heroSpawnPointOffset = 0;
			_spawnDirection = -1;

			if (_activeSequence.GetType() == typeof(MatchSequence))
			{
				_characterCollection.SpawnCharacters();
			}
			else
			{
				_characterCollection.JoinCharacters(true, true, true);
			}

			yield return new WaitUntil(() => _characterCollection.CharactersReady);

			GameManagers.Match.NextState();
		}

		/// <summary>
		/// Yields one frame before touching the HUD. When the countdown reaches zero, _OnTimerTick
		/// switches to PLAY.
		/// </summary>
		IEnumerator _StartCountdown()
		{
			yield return null;

			// enable the countdown graph on the hud
			(Menu<GameHUD>.Instance as MatchHud).countdownImage.gameObject.SetActive(true);

			_manager.Timer.RunCountdown(Parameters.countdownTimer);
		}

		IEnumerator _StartMapSequence()
		{
			yield return null;
			_manager.SetState(MatchManager.State.LOAD);
		}

		void _MatchAssetsLoaded(UnityEngine.Object assetObject)
		{
			// activate the match state
			GameState<GameStateMatch>.Activate();
		}

		/// <summary>
		/// Returns at once if END is already set, so a second boss or hero death cannot change the
		/// result. On a hero win, the listener is attached only while the active sequence's
		/// dispatcher runs, so exactly those items are captured; any other result drops the
		/// collected items. Entering END starts _EndGame.
		/// </summary>
		void _StopMatch(MatchResult result)
		{
			if (_manager.GetState() == MatchManager.State.END) return;

			// stop the countdowns
			_manager.Timer.StopCountdown();

			_result = result;

			// send to all clients
			_modeEventsChannel.TriggerEvent(e_matchResult, new IntEventData((int)result));

			if (result == MatchResult.HERO_WIN)
			{
				var dispatcher = _activeSequence.GetComponent<ItemDispatcher>();
				if (dispatcher != null)
				{
					_itemsListener.Attach(dispatcher);
					dispatcher.Run();
					_itemsListener.Detach();
				}
			}
			else
			{
				_itemsListener.Clear();
			}

			// go to match end state
			_manager.SetState(MatchManager.State.END);
		}

		public void SkipIntro()
		{
			if (CanSkip())
			{
				_sequenceChain.Skip();
			}
		}

		/// <summary>
		/// EndClear destroys characters and actors at most once: the flag is armed after the delay
		/// and cleared on use. It runs before the END sequences and again in the boss-win fade, so
		/// the second call does nothing when the first already ran.
		/// </summary>
		IEnumerator _EndGame()
		{
			var endClearPending = false;
			
			void EndClear()
			{
				if (endClearPending)
				{
					GameManagers.Characters.DestroyCharacters();
					GameManagers.Actors.DestroyAll();
					endClearPending = false;
				}
			}

			yield return new WaitForSeconds(endGamePreClearDelay);

			endClearPending = true;

			if (_stateSequences != null && _stateSequences.TryGetValue(MatchManager.State.END, out var sequences))
			{
				EndClear();
				
				for (var i = 0; i < sequences.Count; ++i)
				{
					var sequence = sequences[i];
					sequence.Play();
					// Each END sequence finishes before the next one starts.
					yield return new WaitWhile(() => sequence.IsPlaying());
				}
			}

			// determine if there are any items to be rewarded
			if (_itemsListener.GetItems().Count > 0)
			{
				var matchAssets = assets.Get<MatchAssets>();
				// Items are only shown when a loot cinematic asset exists; they are cleared either
				// way.
				if (matchAssets.lootCinematic && matchAssets.lootCinematic.@object)
				{
					var lootCutsceneObject = Instantiate(matchAssets.lootCinematic.@object as GameObject);
					_lootCutscene = lootCutsceneObject.GetComponent<LootCutscene>();

					_lootCutscene.Items = _itemsListener.GetItems();
					_lootCutscene.SetVictoryStatus(_result == MatchResult.HERO_WIN);
					_lootCutscene.Play();

					yield return new WaitWhile(() => _lootCutscene.IsPlaying());

					Destroy(_lootCutscene.gameObject);
				}

				_itemsListener.Clear();
			}

			// do this afterwards because game sequence is going to spawn and despawn some characters
			if (_result == MatchResult.BOSS_WIN)
			{
				// Destruction, stopping the chain and loading the story scene happen only once the
				// screen is covered by the fade; the coroutine waits for the scene-load callback.
				bool _sceneLoaded = false;
				FadeMenu<LoadingScreenMenu>.FadeIn(0.75f, null, () =>
				{
					EndClear();
					_sequenceChain.Stop();
					SceneManager.Instance.LoadScene(storyScene, true, true, () => _sceneLoaded = true);
				});
				yield return new WaitUntil(() => _sceneLoaded);
			}

			GameState<GameStateModeLaunch>.Activate();
		}

		/// <summary>
		/// Applies broadcast values locally: the life pool goes through the clamping setter, and
		/// the match result is cast back from its int. A boss-killer event is only read on
		/// non-master peers, from values[0] as group id and values[1] as local id.
		/// </summary>
		protected override void _OnModeEvent(int eventId, IEventData data)
		{
			base._OnModeEvent(eventId, data);

			switch (eventId)
			{
				case e_lifePoolCount:
					{
						LifePoolCount = (data as IntEventData).value;
						break;
					}
				case e_matchResult:
					{
						_result = (MatchResult)(data as IntEventData).value;
						break;
					}
				case e_bossKiller:
					{
						if (!GameManagers.Match.IsMaster())
						{
							var gId = (data as IntArrayEventData).values[0];
							var pId = (data as IntArrayEventData).values[1];
							BossKiller = GameManagers.Room.FindPlayer(p => (p.GroupId == gId && p.Description.localId == pId));
						}
						break;
					}
			}
		}

		/// <summary>
		/// Replays the current campaign entry and returns to the menu, the same steps as the
		/// ResetIntro console command.
		/// </summary>
		public void ResetCampaign()
		{
			GameManagers.Progression.Campaign.ReplayCurrent();
			GameState<GameStateMenu>.Activate();
		}

        #endregion

        [ConsoleCmd]
        public static void ResetIntro()
        {
            GameManagers.Progression.Campaign.ReplayCurrent();
            GameState<GameStateMenu>.Activate();
        }

        /// <summary>
        /// The first local player that is human.
        /// </summary>
        public IGameRoomPlayer GetProtagonist()
        {
            return GameManagers.Room.FindLocalPlayer(p => p.IsHuman());
        }
    }
}
