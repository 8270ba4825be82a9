/*
 * Runs a tutorial version of the boss-versus-heroes match, driven by the match manager's state
 * changes: SETUP picks the tutorial map, LOAD loads match assets, INIT builds the camera, HUD and
 * effects, and READY drops into WAIT, where tutorial chapters play. When a faction's tutorial
 * chain finishes, or StartMatch or Rematch is called, that faction's character lineup joins and
 * the state moves through COUNTDOWN to PLAY. A boss death or the heroes running out of lives ends
 * the match, plays a victory cinematic and shows the finish menu. The _tutorialMatchRunning flag
 * is the state shared by these paths. It switches spawn selection between tutorial rules and match
 * rules. The shared hero life pool is changed through mode events so all peers see the same value.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using TalviNix;
using TalviNix.Assets;
using TalviNix.Game;
using TalviNix.UI;

namespace TalviNix
{
	/// <summary>
	/// Relies on MatchMode for _manager, assets, _result, _spawnPoints and _modeEventsChannel.
	/// </summary>
	public class BossVsVikingsTutorialMode : MatchMode
	{
		[Header("Map")]
		public string tutorialMapName = "";
		
		[Serializable]
		public class CharacterLineup
		{
			public PlayerFaction faction;
			public string[] characters;
		}
		public CharacterLineup[] tutorialGameCharacters;

		[Header("Intro")]
		public float startDelay = 3f;

		List<GameRoom.PlayerSlot> _vikingSlots = new List<GameRoom.PlayerSlot>();

		int _lifePoolCount = 0;
		/// <summary>
		/// The setter clamps at zero and broadcasts the stored value, so setting -2 stores and
		/// announces 0; reading the field directly skips neither step, but writes should go through
		/// here.
		/// </summary>
		public int LifePoolCount
		{
			get
			{
				return _lifePoolCount;
			}
			set
			{
				_lifePoolCount = Mathf.Max(0, value);
				GameManagers.Events.Trigger(BossVsVikingsMode.c_lifePoolCount, new IntEventData(_lifePoolCount));
			}
		}

		[Header("Endgame")]
		public float endGameDelay = 2f;
		/// <summary>
		/// Event ids sent on the mode events channel and dispatched in _OnModeEvent.
		/// </summary>
		public const int e_lifePoolCount = 1;
		public const int e_matchResult = 2;
		public const int e_mapOptions = 3;
		public const int e_bossKiller = 4;

		/// <summary>
		/// Filled only on non-master peers, from an e_bossKiller event.
		/// </summary>
		public IGameRoomPlayer bossKiller = null;
		public bool isBossUpgraded = false;

		/// <summary>
		/// The chain whose sequence played most recently; playing a sequence from another chain
		/// stops this one first, so at most one tutorial chain runs.
		/// </summary>
		GameSequenceChain _activeTutorialChain = null;
		TutorialCharacters _tutorialCharacters = null;
		/// <summary>
		/// Remembered by _StartMatch so Rematch can replay it; while it is NONE, Rematch does
		/// nothing.
		/// </summary>
		PlayerFaction _tutorialMatchFaction = PlayerFaction.NONE;
		/// <summary>
		/// Passed once to TutorialChaptersMenu.Show and then cleared, so a true value affects only
		/// the next showing.
		/// </summary>
		bool _expandChapters = false;
		/// <summary>
		/// True from _StartMatch until WAIT or END; spawn methods check it to choose tutorial or
		/// match rules.
		/// </summary>
		bool _tutorialMatchRunning = false;

		protected override void Awake()
		{
			base.Awake();

			_tutorialCharacters = GetComponent<TutorialCharacters>();

			TutorialFaction[] factions = GetComponents<TutorialFaction>();
			for(int i = 0; i < factions.Length; i++)
			{
				PlayerFaction f = factions[i].faction;
				// The faction is copied to f so each lambda keeps its own faction; capturing
				// factions[i] would read the shared loop index when the chain finishes.
				factions[i].sequenceChain.OnPlaySequence += _OnPlayTutorialSequence;
				factions[i].sequenceChain.OnChainFinished += () =>
				{
					_OnTutorialChainFinished(f);
				};
			}
		}

		protected override void Start()
		{
			base.Start();
			
			// These transitions carry the flow from LOAD to INIT and from INIT to READY, the step
			// _OnMatchInit takes with NextState.
			_manager.AddTransition(MatchManager.State.LOAD, MatchManager.State.INIT);
			_manager.AddTransition(MatchManager.State.INIT, MatchManager.State.READY);

			_manager.OnStateChanged += _OnMatchStateChange;
			// Only the master counts down, so only it turns COUNTDOWN into PLAY.
			if(_manager.IsMaster())
			{
				_manager.Timer.OnSecondsTickCountdown += _OnTimerTick;
			}

			_activeTutorialChain = null;

			// The handler is subscribed above first, so entering SETUP runs _OnMatchSetup.
			_manager.SetState(MatchManager.State.SETUP);
		}

		protected bool[] _showFactionScreen = new bool[] { true, true };
		/// <summary>
		/// The sign applied to the hero fan-out offset; it starts at -1 and flips after every hero
		/// start spawn.
		/// </summary>
		protected int _spawnDirection = -1;

		public override SpawnPoint GetStartSpawnPoint(PlayerEntity player)
		{
			if (player == null)
				return null;

			if(!_tutorialMatchRunning)
			{ 
				return GetSpawnPoint(player);
			}

			return _GetStartSpawnPoint_Match(player);
		}

		/// <summary>
		/// Heroes placed since _StartMatch reset it to 0; it drives the fan-out below.
		/// </summary>
		protected int _heroSpawnPointOffset;
		public override SpawnPoint GetSpawnPoint(PlayerEntity player)
		{
			if (player == null)
				return null;

			if (_tutorialMatchRunning)
			{
				return _GetSpawnPoint_Match(player);
			}
			
			PlayerFaction pf = player.character.RoomPlayer.Faction;
			List<SpawnPoint> psp = GetSpawnPoints(pf, false);
			SpawnPoint sp = psp.Find(s => s.Player == player.character.RoomPlayer);

			// if no spawn point for this player yet, get a random one.
			if(sp == null)
			{
				return GetRandomSpawnPoint(pf, false);
			}
			return sp;
		}

		/// <summary>
		/// Fetched on the first _StartMatch and then kept for later matches and rematches.
		/// </summary>
		protected List<SpawnPoint> _heroSpawnPoints;
		/// <summary>
		/// Needs a non-empty _heroSpawnPoints, since the index is taken modulo its count. Non-hero
		/// factions get a random start point.
		/// </summary>
		public SpawnPoint _GetStartSpawnPoint_Match(PlayerEntity player)
		{
			SpawnPoint s;
			PlayerFaction pf = player.character.RoomPlayer.Faction;

			if (pf == PlayerFaction.HERO)
			{
				int spawnIndex = _heroSpawnPoints.Count / 2;
				// Hero start points fan out from the middle of the list, alternating sides: with 5
				// points and offsets 0,1,2,... the indices are 2, 3, 1, 4, 0. The distance from the
				// middle grows every other spawn; more heroes than the list holds wrap around.
				int index = (spawnIndex + _spawnDirection * ((_heroSpawnPointOffset + 1) / 2)) % _heroSpawnPoints.Count;
				// C# % keeps the sign of the left operand. With 5 points, 2 - 3 = -1 stays -1 and
				// is shifted to 4.
				if (index < 0)
					index += _heroSpawnPoints.Count;
				s = _heroSpawnPoints[index];
				_heroSpawnPointOffset++;

				_spawnDirection *= -1;
			}
			else
			{
				s = GetRandomSpawnPoint(player.character.RoomPlayer.Faction, true);
			}

			return s;

		}

		/// <summary>
		/// A boss respawn reuses the start rule, which gives it a random point. A hero is placed
		/// using the boss avatar's current position when a boss avatar exists, and otherwise gets a
		/// random hero point. Other factions use the base rule.
		/// </summary>
		public SpawnPoint _GetSpawnPoint_Match(PlayerEntity player)
		{
			SpawnPoint s;
			PlayerFaction pf = player.character.RoomPlayer.Faction;

			switch (pf)
			{
				case PlayerFaction.BOSS:
					return _GetStartSpawnPoint_Match(player);
				case PlayerFaction.HERO:
					if (BossAvatar.instance)
					{
						return GetSpawnPoint(PlayerFaction.HERO, BossAvatar.instance.transform.position, 25.0f, float.MaxValue, true, true);
					}
					s = GetRandomSpawnPoint(PlayerFaction.HERO, true);
					break;
				default:
					return base.GetSpawnPoint(player);
			}

			return s;
		}


		/// <summary>
		/// A request succeeds only for a dead player with a faction while the shared pool still
		/// holds lives.
		/// </summary>
		public override bool CanRequestRespawn(AvatarState playerState)
		{
			if (playerState == null)
				return false;

			if (playerState.player.character.RoomPlayer.Faction == PlayerFaction.NONE)
				return false;

			if (playerState.CurrentState == AvatarState.State.Dead && _lifePoolCount > 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Base handling runs first. Killing the boss ends the match as a hero win. A hero death
		/// ends it as a boss win only when the pool is empty and no hero in allHeroPlayers is still
		/// alive.
		/// </summary>
		public override void PlayerKilled(AvatarState playerState)
		{
			base.PlayerKilled(playerState);

			switch (playerState.player.character.RoomPlayer.Faction)
			{
				case PlayerFaction.BOSS:
					_StopMatch(MatchMode.MatchResult.HERO_WIN);
					break;
				case PlayerFaction.HERO:
					if (_lifePoolCount == 0)
					{
						bool end = true;
						foreach (PlayerEntity p in PlayerEntity.allHeroPlayers)
						{
							if (((HeroPlayer)p).avatarState.CurrentState == AvatarState.State.Alive)
							{
								end = false;
								break;
							}
						}
						if (end)
						{
							_StopMatch(MatchMode.MatchResult.BOSS_WIN);
						}
					}
					break;
			}
		}

		/// <summary>
		/// force skips the pool check. Otherwise the pool must be positive, and the decrement is
		/// not written here: it is sent as e_lifePoolCount and stored when _OnModeEvent receives
		/// it, so a pool of 3 sends 2.
		/// </summary>
		public override bool Respawn(AvatarState playerState, bool force = false, float hpRatio = 1.0f)
		{
			if (playerState.player.character.RoomPlayer.Faction == PlayerFaction.NONE)
				return false;

			if (playerState.CurrentState != AvatarState.State.Dead)
				return false;

			if (!force)
			{
				if (_lifePoolCount <= 0)
					return false;

				_modeEventsChannel.TriggerEvent(e_lifePoolCount, new IntEventData(_lifePoolCount - 1));
			}


			playerState.Respawn(hpRatio);
			// Forced respawns get the same invulnerability window.
			playerState.SetInvulnerabilityForTime(MatchMode.Parameters.heroRespawnInvincibilityTime);
			return true;
		}

		public override void PauseMatch()
		{
			SimpleMenu<TutorialPauseMenu>.Show();
		}

		/// <summary>
		/// Starts the faction's match directly, without waiting for its tutorial chain to finish.
		/// </summary>
		public void StartMatch(PlayerFaction faction)
		{
			StartCoroutine(_StartMatch(faction));
		}

		#region Match Manager.
		/// <summary>
		/// States not listed here, such as PLAY and VOTE, cause no action in this mode.
		/// </summary>
		private void _OnMatchStateChange(MatchManager.State state)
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
				case MatchManager.State.END:
					_OnMatchEnd();
					break;
				case MatchManager.State.RESET:
					_OnMatchReset();
					break;
			}
		}

		protected void _OnMatchSetup()
		{
			_tutorialCharacters.PreloadAvatars();

			int mapIndex = SceneManager.Instance.gameScenes.FindIndex(m => m == tutorialMapName);
			_manager.SelectMap(mapIndex);
			_manager.SetState(MatchManager.State.LOAD);
		}

		/// <summary>
		/// Asset loading starts from the loading screen fade's callback; _MatchAssetsLoaded then
		/// activates the match game state.
		/// </summary>
		protected void _OnMatchLoad()
		{
			FadeMenu<LoadingScreenMenu>.FadeIn(0.5f, null, () =>
			{
				assets.Load(_MatchAssetsLoaded, typeof(MatchAssets));
			});
		}

		protected void _OnMatchCountdown()
		{
			if (!GameManagers.Match.IsMaster())
				return;

			StartCoroutine(_StartCountdown());
		}

		/// <summary>
		/// Stops any leftover countdown and camera cutscene. It clears the result and the boss
		/// upgrade, and creates the camera rig, HUD and effects from MatchAssets where present. It
		/// then refills the pool, sets up scene actors and moves on to READY.
		/// </summary>
		protected void _OnMatchInit()
		{
			GameManagers.Match.Timer.StopCountdown();

			GameCameraCutscene cameraCutscene = UnityEngine.Object.FindObjectOfType<GameCameraCutscene>();
			if (cameraCutscene)
			{
				cameraCutscene.Stop();
			}

			_result = MatchResult.NONE;
			isBossUpgraded = false;

			MatchAssets matchAssets = assets.Get<MatchAssets>();
			if (matchAssets)
			{
				if (matchAssets.cameraRig && matchAssets.cameraRig.@object)
				{
					Instantiate(matchAssets.cameraRig.@object);
				}

				if (matchAssets.hudManager)
				{
					Instantiate(matchAssets.hudManager);
				}

				if (matchAssets.fxManager)
				{
					Instantiate(matchAssets.fxManager);
				}

				if (matchAssets.mixerSnapshot)
				{
					matchAssets.mixerSnapshot.TransitionTo(1.0f);
				}
			}

			// Refills the shared pool at init.
			LifePoolCount = MatchMode.Parameters.heroLifePoolCount;

			GameManagers.Actors.SetupSceneActors();
			GameManagers.Match.NextState();
		}

		/// <summary>
		/// Returning to the tutorial switches spawns back to tutorial rules and refills the pool,
		/// so tutorial deaths do not carry into the next match.
		/// </summary>
		protected void _OnMatchWait()
		{
			_tutorialMatchRunning = false;
			LifePoolCount = MatchMode.Parameters.heroLifePoolCount;
		}

		protected void _OnMatchReady()
		{
			StartCoroutine(_StartTutorial());
		}

		/// <summary>
		/// Enters WAIT, then after one frame starts the stopwatch on the master. It shows the HUD
		/// if it is hidden, and then the chapters menu.
		/// </summary>
		IEnumerator _StartTutorial()
		{
			_manager.SetState(MatchManager.State.WAIT);

			yield return null;

			if (_manager.IsMaster())
			{
				GameManagers.Match.Timer.StartStopwatch();
			}

			if (!Menu<GameHUD>.Instance.IsActive)
			{
				SimpleMenu<GameHUD>.Show();
			}

			TutorialChaptersMenu.Show(_expandChapters);
			_expandChapters = false;
		}

		/// <summary>
		/// Also reached from Rematch, which replays the stored faction without a chain having run.
		/// </summary>
		void _OnTutorialChainFinished(PlayerFaction faction)
		{
			_activeTutorialChain = null;
			StartCoroutine(_StartMatch(faction));
		}

		void _OnPlayTutorialSequence(GameSequenceChain chain, GameSequence sequence)
		{
			if(chain != _activeTutorialChain)
			{
				if (_activeTutorialChain)
				{
					_activeTutorialChain.Stop();
				}

				_activeTutorialChain = chain;
			}
		}
	
		/// <summary>
		/// Clearing the flag first means any respawn after the match uses tutorial spawn rules.
		/// </summary>
		protected void _OnMatchEnd()
		{
			_tutorialMatchRunning = false;
			StartCoroutine(_EndGame());
		}

		/// <summary>
		/// Shows the HUD if hidden, refills the pool and starts the last faction's match again.
		/// </summary>
		public void Rematch()
		{
			if (_tutorialMatchFaction != PlayerFaction.NONE)
			{
				if (!Menu<GameHUD>.Instance.IsActive)
				{
					SimpleMenu<GameHUD>.Show();
				}

				LifePoolCount = MatchMode.Parameters.heroLifePoolCount;
				_OnTutorialChainFinished(_tutorialMatchFaction);
			}
		}

		/// <summary>
		/// Resets the hero fan-out, queues the faction's lineup and waits each frame until the
		/// characters are ready before entering COUNTDOWN. If no lineup matches, the state is not
		/// advanced.
		/// </summary>
		IEnumerator _StartMatch(PlayerFaction faction)
		{
			_tutorialMatchRunning = true;
			_tutorialMatchFaction = faction;

			if(_heroSpawnPoints == null)
			{
				_heroSpawnPoints = GetSpawnPoints(PlayerFaction.HERO, true);				
			}
			_heroSpawnPointOffset = 0;

			CharacterLineup cl = Array.Find(tutorialGameCharacters, l => l.faction == faction);
			if (cl != null)
			{
				for (int c = 0; c < cl.characters.Length; c++)
				{
					_tutorialCharacters.UseCharacter(cl.characters[c], null);
				}
				_tutorialCharacters.JoinCharacters(true, true, true);

				yield return new WaitUntil(() => _tutorialCharacters.CharactersReady);

				_manager.SetState(MatchManager.State.COUNTDOWN);
			}
		}

		/// <summary>
		/// Clears spawn points and master timers, destroys characters and actors, and resets id
		/// counters and the object library. It then returns to the lobby state and re-enters SETUP,
		/// which selects the tutorial map again.
		/// </summary>
		protected void _OnMatchReset()
		{
			if (_spawnPoints != null)
			{
				_spawnPoints.Clear();
			}

			if (GameManagers.Match.IsMaster())
			{
				GameManagers.Match.Timer.StopCountdown();
				GameManagers.Match.Timer.PauseStopwatch();
				GameManagers.Match.Timer.ResetStopwatch();
			}

			GameManagers.Characters.DestroyCharacters();
			GameManagers.Actors.DestroyAll();
			GameFxManager.ResetIds();
			EntityIdentity.ResetIds();
			GameObjectsLibrary.Clear();

			GameState<GameStateLobby>.Activate();

			_manager.SetState(MatchManager.State.SETUP);
		}
		#endregion

		#region Gameplay.
		/// <summary>
		/// Waits a frame, then shows the HUD's countdown image and runs a 5 second countdown; the
		/// HUD must be a MatchHud for the cast to work.
		/// </summary>
		IEnumerator _StartCountdown()
		{
			yield return null;

			(Menu<GameHUD>.Instance as MatchHud).countdownImage.gameObject.SetActive(true);
			_manager.Timer.RunCountdown(5f);
		}

		/// <summary>
		/// The timer reports zero at the end of a countdown; only COUNTDOWN reacts, moving to PLAY.
		/// </summary>
		private void _OnTimerTick(float time)
		{
			if (time == 0f)
			{
				MatchManager.State s = _manager.GetState();
				switch (s)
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

		IEnumerator _LoadMatch()
		{
			yield return new WaitForSeconds(MatchMode.Parameters.voteResultsTimer);
			_manager.SetState(MatchManager.State.LOAD);
		}

		private void _MatchAssetsLoaded(UnityEngine.Object assetObject)
		{
			GameState<GameStateMatch>.Activate();
		}

		/// <summary>
		/// The END check makes repeated calls harmless; the first result is stored, broadcast and
		/// followed by END, which runs _OnMatchEnd.
		/// </summary>
		void _StopMatch(MatchMode.MatchResult result)
		{
			if (_manager.GetState() != MatchManager.State.END)
			{
				_manager.Timer.StopCountdown();

				_result = result;
				_modeEventsChannel.TriggerEvent(e_matchResult, new IntEventData((int)result));
				_manager.SetState(MatchManager.State.END);
			}
		}

		GameObject _endCinematicInstance = null;
		/// <summary>
		/// Waits a fixed 2 seconds before choosing the cinematic.
		/// </summary>
		IEnumerator _EndGame()
		{
			yield return new WaitForSeconds(2f);

			_ShowCinematic();
		}

		/// <summary>
		/// A missing cinematic asset, or a result of NONE, plays nothing, and then the finish menu
		/// is not shown either.
		/// </summary>
		private void _ShowCinematic()
		{
			MatchAssets matchAssets = assets.Get<MatchAssets>();

			switch (_result)
			{
				case MatchResult.HERO_WIN:
					if (matchAssets.heroCinematic && matchAssets.heroCinematic.@object)
					{
						_endCinematicInstance = Instantiate(matchAssets.heroCinematic.@object as GameObject);
						EndGameCutscene cutscene = _endCinematicInstance.GetComponent<EndGameCutscene>();
						cutscene.CurtainOnly = true;
						cutscene.OnFinished = _OnCinematicEnded;
						cutscene.Play();
					}
					else
					{
						Debug.LogError("Cannot find hero victory cinematic in match assets!");
					}
					break;
				case MatchResult.BOSS_WIN:
					if (matchAssets.bossCinematic && matchAssets.bossCinematic.@object)
					{
						_endCinematicInstance = Instantiate(matchAssets.bossCinematic.@object as GameObject);
						EndGameCutscene bossCutscene = _endCinematicInstance.GetComponent<EndGameCutscene>();
						bossCutscene.CurtainOnly = true;
						bossCutscene.OnFinished = _OnCinematicEnded;
						bossCutscene.Play();
					}
					else
					{
						Debug.LogError("Cannot find boss victory cinematic in match assets!");
					}
					break;
			}
		}

		/// <summary>
		/// Shows the finish menu, then destroys the cinematic object created in _ShowCinematic.
		/// </summary>
		void _OnCinematicEnded()
		{
			SimpleMenu<TutorialFinishMenu>.Show();
			Destroy(_endCinematicInstance);
		}
		#endregion

		#region Events.
		/// <summary>
		/// The pool value goes through LifePoolCount, so clamping and the broadcast apply to
		/// received values too. Boss-killer events carry a group id and a local id, which are
		/// matched against room players.
		/// </summary>
		protected override void _OnModeEvent(int eventId, IEventData data)
		{
			base._OnModeEvent(eventId, data);

			switch(eventId)
			{
				case e_lifePoolCount: LifePoolCount = (data as IntEventData).value; break;
				case e_matchResult: _result = (MatchResult)(data as IntEventData).value; break;
				case e_bossKiller:
					if (!GameManagers.Match.IsMaster())
					{
						int gId = (data as IntArrayEventData).values[0];
						int pId = (data as IntArrayEventData).values[1];

						bossKiller = GameManagers.Room.FindPlayer(p => p.GroupId == gId && p.Description.localId == pId);
					}
					break;
			}
		}
		#endregion
	}
}
