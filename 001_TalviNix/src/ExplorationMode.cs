using TalviNix.Assets;
using TalviNix.Game;
using TalviNix.Inventory;
using TalviNix.Progression;
using TalviNix.UI;
using TalviNix.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace TalviNix
{
  /// <summary>
  /// Single-player mode: one hero joins, loot is dispatched at the end of each round, and RESET
  /// loops the match back to WAIT instead of leaving.
  /// </summary>
  public class ExplorationMode : MatchMode, IThirdPersonViewMode
  {
    /// <summary>
    /// Used as a quarter in _EndGame: with the default of 4, the HUD is hidden and players leave
    /// after 1 second.
    /// </summary>
    [HeaderAttribute("Additional settings")]
    public float endGamePreClearDelay = 4;

    /// <summary>
    /// Player inventory prefab to use for this determined game mode.
    /// </summary>
    public PrefabAssetReference inventoryPrefab;

    /// <summary>
    /// The player's deployer.
    /// </summary>
    public PrefabAssetReference deployerPrefab;

    /// <summary>
    /// Prefab that represents and obstacle on the map.
    /// </summary>
    public PrefabAssetReference mapObstaclePrefab;

    /// <summary>
    /// When the match is over, the items that will be send to loot, if any.
    /// </summary>
    public ItemInfoList transferableItems;

    // Map obstacles that have been created
    protected List<Actor> _mapObstacles = new List<Actor>();

    /// <summary>
    /// Shared respawn budget for the hero side; it is written only through LifePoolCount so it
    /// stays non-negative and its event is raised.
    /// </summary>
    private int _lifePoolCount;

    private CharacterCollection _characterCollection;

    protected LoadingScreenContent _winContent;
    protected LoadingScreenContent _loseContent;

    // Distribution policy for drops created by monsters.
    protected LootPolicy _lootPolicy;
    protected ItemDispatcher _itemDispatcher;
    protected ItemDispatchListener _itemDispatchListener;
    protected IItemContainer _matchInventory;
    protected IGameRoomPlayer _inventoryOwner;

    /// <summary>
    /// This is the roor prefab that is selected by the user when doing his selection of character.
    /// </summary>
    protected GameObject _characterSelectionPrefab;
    protected TransformsCollection _transformsCollection;

    /// <summary>
    /// The camera for the whole game.
    /// </summary>
    protected GameObject _gameCameraPrefab;

    // Camera for the whole game
    protected GameObject _gameCameraRig;

    /// <summary>
    /// Name of the trasform in the map's list of transformations that defines the position and rotation of the character selection.
    /// </summary>
    public string chrSelectionRootName = "ChrSelRig";

    // Name of the transform in the map's list of transformations that defines the parent of the map obstacles
    public string mapObstaclesParentTransformName = "Obstacles";

    public const int e_lifePoolCount = 1;
    public const int e_matchResult = 2;
    public const int e_mapOptions = 3;

    public int LifePoolCount
    {
      set
      {
        // Negative values clamp to 0, so a decrement from 0 never drops below zero and Respawn
        // keeps refusing.
        _lifePoolCount = Mathf.Max(0, value);
        // Raised under BossVsVikingsMode's event id, so listeners for that mode's life pool also
        // update here.
        GameManagers.Events.Trigger(BossVsVikingsMode.c_lifePoolCount, new IntEventData(_lifePoolCount));
      }
      get
      {
        return _lifePoolCount;
      }
    }

    protected override void Awake()
    {
      base.Awake();

      _characterCollection = GetComponent<CharacterCollection>();
      _lootPolicy = GetComponent<LootPolicy>();
      // The dispatcher and listener are added at runtime, so the prefab needs no copies; the
      // listener must attach before any loot policy runs.
      _itemDispatcher = gameObject.AddComponent<ItemDispatcher>();
      _itemDispatchListener = gameObject.AddComponent<ItemDispatchListener>();
      _itemDispatchListener.Attach(_itemDispatcher);
    }

    protected override void Start()
    {
      base.Start();

      // The states chain SETUP→LOAD→INIT→WAIT→READY; COUNTDOWN, PLAY, END and RESET are entered by
      // explicit SetState calls instead.
      _manager.AddValidTransitions(MatchManager.State.SETUP, MatchManager.State.LOAD);
      _manager.AddTransition(MatchManager.State.LOAD, MatchManager.State.INIT);
      _manager.AddTransition(MatchManager.State.INIT, MatchManager.State.WAIT);
      _manager.AddTransition(MatchManager.State.WAIT, MatchManager.State.READY);

      // Subscribe before SetState(SETUP) below, or the SETUP handler (which selects the map) would
      // not run.
      _manager.OnStateChanged += _OnMatchStateChange;
      _manager.AddMapSelectCallback(_OnMapSelected);

      // Only the master drives timer-based transitions, so clients never advance COUNTDOWN→PLAY on
      // their own.
      if (_manager.IsMaster())
      {
        _manager.Timer.OnSecondsTickCountdown += _OnTimerTick;
        _manager.Timer.OnSecondsTickStopwatch += _OnStopwatchTick;
      }

      _manager.SetState(MatchManager.State.SETUP);

      // let the app know we are playing an exploration mode

      GameManagers.Progression.Multiplayer.SetActiveMode(this);

      // send metrics
      GameManagers.Analytics.SendEnterBossgard();
    }

    protected override void OnDestroy()
    {
      // we are leaving now

      base.OnDestroy();

      GameManagers.Progression.Multiplayer.SetActiveMode(null);
    }

    /// <summary>
    /// An index of -1 means no map is selected, so null is returned rather than indexing mapList.
    /// </summary>
    public override string[] GetSelectedScenes(int index) => index == -1 ? null : new string[] { mapList[index].name };

    /// <summary>
    /// Gets a spawnpoint for the player on their first spawn on a round.
    /// </summary>
    public override SpawnPoint GetStartSpawnPoint(PlayerEntity player)
    {
      if (player == null) return null;

      return GetRandomSpawnPoint(player.character.RoomPlayer.Faction, true);
    }

    /// <summary>
    /// Gets a spawnpoint for the player during a match.
    /// </summary>
    public override SpawnPoint GetSpawnPoint(PlayerEntity player)
    {
      if (player == null) return null;

      return GetRandomSpawnPoint(player.character.RoomPlayer.Faction, true);
    }

    public override bool CanRequestRespawn(AvatarState playerState)
    {
      if (playerState == null) return false;

      // this cannot die
      if (playerState.player.character.RoomPlayer.Faction == PlayerFaction.BOSS) return false;

      // we cannot spawn if we are not in a dead state
      if (playerState.CurrentState == AvatarState.State.Dead && _lifePoolCount > 0)
      {
        return true;
      }

      //If our clan has no more respawns available
      return false;
    }

    public override bool Respawn(AvatarState playerState, bool force = false, float hpRatio = 1)
    {
      // the boss cannot respawn
      if (playerState.player.character.RoomPlayer.Faction == PlayerFaction.BOSS) return false;

      if (playerState.CurrentState != AvatarState.State.Dead) return false;

      // A forced respawn (see _RespawnPlayer) skips the pool check and does not consume a life.
      if (!force)
      {
        if (_lifePoolCount <= 0) return false;

        // The decrement goes out as a mode event rather than being written locally; _OnModeEvent
        // applies it, so every peer sees the same count.
        _modeEventsChannel.TriggerEvent(e_lifePoolCount, new IntEventData(_lifePoolCount - 1));
      }

      playerState.Respawn(hpRatio);
      // Set after Respawn so the invulnerability window starts from the revive.
      playerState.SetInvulnerabilityForTime(MatchMode.Parameters.heroRespawnInvincibilityTime);
      return true;
    }

    public override void PauseMatch()
    {
      // this is necessary because the boss character would be blocked and viking characters would be able to move in the menu
      SimpleMenu<MatchPauseMenu>.Show();
    }

    public override void EndMatch(MatchMode.MatchResult result)
    {
      GameManagers.Match.Mode.Result = result;
      _StopMatch(result);
    }

    public override int GetWinningTeam()
    {
      // Returns 0 whenever any result is set and 1 only while the result is NONE.
      if (GameManagers.Match.Mode.Result != MatchResult.NONE) return 0;

      return 1;
    }

    public override IEventData GetEventData(int eventId)
    {
      switch (eventId)
      {
        case e_lifePoolCount: return new IntEventData(LifePoolCount);

        default:
          return null;
      }
    }

    private void _OnMapSelected(int mapIdx)
    {
      StartCoroutine(_StartMapSequence());
    }

    /// <summary>
    /// Provides the life cycle management for matches between players. Matches are actually broken
    /// into three phases or states, SETUP, LOAD, and PLAY. During SETUP the match is created and players
    /// have an opportunity to configure it. Once the start match command is received then the
    /// scene to host the match is loaded and the scene specific components busy themselves with
    /// the LOAD state. Once everything is ready all participating players proceed to the PLAY state.
    /// 
    /// All aspects of game mode must be implemented as a GameComponent so that hte ModeManager can properly
    /// manage it. Some aspects are generic for all game modes and belong in here while more specific aspects
    /// that vary for this game mode should be implemented as a component specific to this mode.
    /// </summary>
    private void _OnMatchStateChange(MatchManager.State state)
    {
      switch (state)
      {
        case MatchManager.State.SETUP:
          {
            _OnMatchSetup();
            break;
          }

        case MatchManager.State.LOAD:
          {
            _OnMatchLoad();
            break;
          }

        case MatchManager.State.INIT:
          {
            _OnMatchInit();
            break;
          }

        case MatchManager.State.WAIT:
          {
            _OnMatchWait();
            break;
          }

        case MatchManager.State.READY:
          {
            _OnMatchReady();
            break;
          }

        case MatchManager.State.COUNTDOWN:
          {
            _OnMatchCountdown();
            break;
          }

        case MatchManager.State.PLAY:
          {
            _OnMatchStart();
            break;
          }

        case MatchManager.State.END:
          {
            _OnMatchEnd();
            break;
          }

        case MatchManager.State.RESET:
          {
            _OnMatchReset();
            break;
          }
      }
    }

    /// <summary>
    /// Always uses the first map; GetMapData likewise ignores the name and returns MapList[0].
    /// </summary>
    protected virtual void _OnMatchSetup()
    {
      _manager.SelectMap(0);
    }

    public override GameMap GetMapData(string mapName)
    {
      return MapList[0];
    }

    protected virtual void _OnMatchLoad()
    {
      // Assets load only once the loading screen is fully faded in, so the scene switch is hidden.
      FadeMenu<LoadingScreenMenu>.FadeIn(0.5f, null, () =>
      {
        assets.Load(_MatchAssetsLoaded, typeof(MatchAssets));
      });
    }

    protected virtual void _OnMatchCountdown()
    {
      // only master runs the countdown

      if (!GameManagers.Match.IsMaster()) return;

      StartCoroutine(_StartCountdown());
    }

    protected virtual void _OnMatchInit()
    {
      // Clears any countdown left over from a previous round before the match restarts from
      // RESET→WAIT.
      GameManagers.Match.Timer.StopCountdown();

      _itemDispatchListener.Clear();
      _result = MatchResult.NONE;

      // extract match assets

      MatchAssets match = assets.Get<MatchAssets>();
      if (match)
      {
        // extract game camera prefab

        if (match.cameraRig && match.cameraRig.@object)
        {
          _gameCameraPrefab = match.cameraRig.@object as GameObject;
        }

        if (match.alternateCameraRig && match.alternateCameraRig.@object)
        {
          _characterSelectionPrefab = match.alternateCameraRig.@object as GameObject;
        }

        // instantiate a HUD manager for the match

        if (match.hudManager)
        {
          Instantiate(match.hudManager);
        }

        // instantiate a FX manager for the match

        if (match.fxManager)
        {
          Instantiate(match.fxManager);
        }

        // apply sound snapshot

        if (match.mixerSnapshot)
        {
          match.mixerSnapshot.TransitionTo(1);
        }

        if (match.heroCinematic)
        {
          _winContent = ((GameObject)match.heroCinematic.@object).GetComponent<LoadingScreenContent>();
        }

        if (match.bossCinematic)
        {
          _loseContent = ((GameObject)match.bossCinematic.@object).GetComponent<LoadingScreenContent>();
        }

        // register manifests

        match.manifests.RegisterAll();

        if (MapManager && MapManager.Assets)
        {
          MapManager.Assets.manifests.Register<FxManifest>();
        }
      }


      // This runs outside the `if (match)` block, so MapManager must exist even when no
      // MatchAssets are loaded.
      _transformsCollection = MapManager.GetComponent<TransformsCollection>();


      // Refills the shared pool at every INIT, which also raises the life-pool event.
      LifePoolCount = Parameters.heroLifePoolCount;


      // this needs to occur after the scene is fully initialized and loaded

      GameManagers.Actors.SetupSceneActors();

      // Moves to WAIT, which spawns the hero via _StartMatch.
      GameManagers.Match.NextState();
    }

    protected virtual void _OnMatchWait()
    {
      GameManagers.Awards.Collector.Start();

      StartCoroutine(_StartMatch());
    }

    protected virtual void _OnMatchReady()
    {
      _manager.SetState(MatchManager.State.COUNTDOWN);
    }

    protected virtual void _OnMatchStart()
    {
      GameManagers.Match.Timer.StartStopwatch();
    }

    protected virtual void _OnMatchEnd()
    {
      // Detached before loot runs, so the player no longer counts as attached during end-of-match
      // processing.
      _mapManager.attachment.Detach();

      GameManagers.Progression.Multiplayer.EndMatch();

      // Cleared before the loot policy runs, so the listener only holds items dispatched for this
      // match.
      _itemDispatchListener.Clear();

      if (!GameManagers.ModeManager.RequestCustomMode)
      {
        _lootPolicy.Run(_itemDispatcher);
      }

      if (transferableItems != null)
      {
        foreach (var item in transferableItems.itemInfoList)
        {
          // For each listed item, copies the match-inventory count into the user's items; only a
          // positive count is added to the loot shown.
          int toInventory = _matchInventory.CopyItemsToContainer(GameManagers.Inventory.GetUserItems(), item);

          if (toInventory > 0)
          {
            _itemDispatchListener.AddDispatchedItem(new DispatchItem() { info = item, quantity = toInventory });
          }
        }
      }

      StartCoroutine(_EndGame());
    }

    private IEnumerator _LootSequence(System.Action OnCompleted)
    {
      if (_itemDispatchListener.GetItems().Count > 0)
      {
        var matchAssets = assets.Get<MatchAssets>();

        if (matchAssets.lootCinematic && matchAssets.lootCinematic.@object)
        {
          // instantiate the cinematic
          var lootCutsceneGo = Instantiate(matchAssets.lootCinematic.@object as GameObject);
          var lootCutscene = lootCutsceneGo.GetComponent<LootCutscene>();
          lootCutscene.Items = _itemDispatchListener.GetItems();

          // Any other result (e.g. NONE) leaves the cutscene's victory status at its default.
          switch (Result)
          {
            case MatchResult.HERO_WIN:
              lootCutscene.SetVictoryStatus(true);
              break;

            case MatchResult.BOSS_WIN:
              lootCutscene.SetVictoryStatus(false);
              break;
          }

          lootCutscene.Play();
          // Polled every frame until the cutscene stops; it is destroyed only afterwards.
          yield return new WaitWhile(() => { return lootCutscene.IsPlaying(); });

          // destroy the cinematic
          Destroy(lootCutscene.gameObject);
        }
      }

      // Called even when nothing is played, so _EndGame's wait always ends.
      OnCompleted?.Invoke();
    }

    protected virtual void _OnMatchReset()
    {
      // The order matters: stale sequences go first, then the timers on the master, the ids, the
      // populations and the actors, then back to WAIT for a new round.
      if (_stateSequences != null)
      {
        _stateSequences.Clear();
      }

      if (GameManagers.Match.IsMaster())
      {
        GameManagers.Match.Timer.StopCountdown();
        GameManagers.Match.Timer.PauseStopwatch();
        GameManagers.Match.Timer.ResetStopwatch();
      }

      // Reset FX/EntityIdentity ids so all to avoid out of order errors in online games
      GameFxManager.ResetIds();
      EntityIdentity.ResetIds();

      // Reset monster pop data
      if (MonsterDirector.Instance)
      {
        MonsterDirector.Instance.ClearAndResetPopulations();
      }

      // Clear remaining interactions
      if (InteractionDirector.Instance)
      {
        InteractionDirector.Instance.ClearAndResetInteractions();
      }

      // Get rid of everything within the map bounds before continuing
      GameManagers.Actors.DestroyAll();


      Destroy(_gameCameraRig);


      VideoManager.Instance.LoadingScreenContent = null;

      GameManagers.Match.SetState(MatchManager.State.WAIT);
    }

    protected virtual void _OnTimerTick(float time)
    {
      // Only the zero tick matters; the countdown reaching 0 during COUNTDOWN is what starts PLAY.
      if (time == 0)
      {
        switch (_manager.GetState())
        {
          case MatchManager.State.SETUP:
            {
              break;
            }

          case MatchManager.State.COUNTDOWN:
            {
              _manager.SetState(MatchManager.State.PLAY);
              break;
            }
        }
      }
    }

    protected virtual void _OnStopwatchTick(float time)
    {

    }

    private IEnumerator _StartMatch()
    {
      PlayerFaction allegiance;

      // This exact instance is matched by reference in FindPlayer below, so it must not be
      // replaced.
      var playerDescription = new PlayerDescription()
      {
        color = Color.white,
        aiLevel = 0,
        isMimic = false,
        name = PlatformManager.Instance.Users?.Moniker(),
        playFabId = GameManagers.PlayFab?.GetLocalPlayFabID(),
      };




      var descriptions = GameManagers.Characters.GetAllPlayableCharacters(PlayerFaction.HERO, 0, null);

      // A random fallback used when no description matches the saved avatar. This throws if the
      // list is empty.
      var chosenDescription = descriptions[UnityEngine.Random.Range(0, descriptions.Length)];

      System.Predicate<PlayableCharacterDescription> _selectChar = (c) => { return c.characterDescription.avatarId == ProgressionManager.PlayerProgressionData.selectedVikAvatarType; };

      // Iterating backwards leaves the lowest-index match chosen when several share the avatar id.
      for (int i = descriptions.Length - 1; i >= 0; i--)
      {
        if (_selectChar(descriptions[i]))
        {
          chosenDescription = descriptions[i];
        }
      }




      // Join as a lobby player only so the selection UI has a player to mark ready; it leaves
      // again below and respawns through CharacterCollection.
      GameManagers.Room.PlayerJoin(
        playerDescription,
        allegiance = PlayerFaction.HERO,
        groupId: -1,
        chosenDescription.characterDescription,
        customization: null);

      // extract player
      var player = GameManagers.Room.FindPlayer(
        (p) =>
        {
          return p.Description == playerDescription;
        });

      var playerCharacter = GameManagers.Characters.GetPlayerCharacter(player);

      Transform rigTransform = _transformsCollection.GetTransform(chrSelectionRootName);
      GameObject rig = Instantiate(_characterSelectionPrefab, rigTransform);

      rig.transform.Defaults();

      if (Menu<GameHUD>.IsOpen())
      {
        SimpleMenu<GameHUD>.Hide();
      }

      SimpleMenu<SurvivalLobbyMenu>.Show();

      yield return new WaitUntil(() => { return player.IsReady; });

      // send analytics and metrics

      GameManagers.Analytics.SendBossgardRoundStart(playerCharacter.Description.avatarId, playerCharacter.Description.gadgetId);

      // hide survival lobby
      SimpleMenu<SurvivalLobbyMenu>.Hide();
      // The player leaves only after the loading screen has closed.
      yield return new WaitUntil(() => { return !Menu<LoadingScreenMenu>.IsOpen(); });

      GameManagers.Room.PlayerLeave(player);

      var spawningHeroCharacter = new CharacterCollection.Character()
      {
        name = playerDescription.name,
        description = playerCharacter.Description,
        faction = allegiance,
      };

      // Replaced with a single entry, so JoinCharacters spawns only this hero.
      _characterCollection.characters = new CharacterCollection.Character[]
      {
        spawningHeroCharacter,
      };

      _characterCollection.UseCharacter(playerDescription.name, null);

      ProgressionManager.SelectCharacter(allegiance, spawningHeroCharacter.description.avatarId);

      // The selection rig is swapped for the game camera and HUD behind the fade, and characters
      // spawn only then.
      FadeMenu<LoadingScreenMenu>.FadeIn(time: 0.5f, endAction: () =>
      {
        Destroy(rig);

        _gameCameraRig = Instantiate(_gameCameraPrefab);

        SimpleMenu<GameHUD>.Show();

        _characterCollection.JoinCharacters(true, true, true);
      });

      // wait for characters to be instantiated

      yield return new WaitUntil(() => { return _characterCollection.CharactersReady; });


      var playerEntity = _characterCollection.GetPlayerEntity(playerDescription.name);

      // attach the player to the mode

      if (playerEntity)
      {
        if (_mapManager != null && _mapManager.attachment != null)
        {
          _mapManager.attachment.Attach(playerEntity);
        }

        // add a player inventory

        GameObject prefab = GameObjectsLibrary.GetObject(inventoryPrefab.name);
        if (prefab)
        {
          var inventory = Instantiate(prefab, playerEntity.transform).GetComponent<PlayerInventory>();
          if (inventory)
          {
            inventory.SetPlayer(playerEntity.AvatarState);
          }

          // The match inventory is set only when the inventory prefab exists; _OnMatchEnd
          // dereferences it when transferableItems is set.
          _matchInventory = playerEntity.AvatarState.Inventory;
          _matchInventory.AddItemCallbacks(_OnItemAdded, _OnItemRemoved);
          _inventoryOwner = playerEntity.character.RoomPlayer;
        }

        // add a deployer

        prefab = GameObjectsLibrary.GetObject(deployerPrefab.name);
        if (prefab)
        {
          var deployer = prefab.GetComponent<DeployerItem>();

          playerEntity.AvatarState.avatar.AddItem(deployer);
        }

        // spawn the choice obstacles

        prefab = GameObjectsLibrary.GetObject(mapObstaclePrefab.name);
        if (prefab != null)
        {
          Transform spawnObstacleParentTransform = _transformsCollection.GetTransform(mapObstaclesParentTransformName);
          if (spawnObstacleParentTransform != null)
          {
            // Each child of the obstacle parent marks one spawn position and rotation; the spawned
            // actors are not added to _mapObstacles.
            for (int i = spawnObstacleParentTransform.childCount - 1; i >= 0; i--)
            {
              GameManagers.Actors.Spawn(EntityId.Invalid, prefab, spawnObstacleParentTransform.GetChild(i).position, spawnObstacleParentTransform.GetChild(i).rotation);
            }
          }
        }

        // Tell the avatar to replace all the restorable items ids with the local id and apply the extra items.
        // refresh the look

        var newCustomization = new CustomizationConfig();
        var extraList = new List<int>();

        // Appends the mode's extra items to the character's own ids; duplicates are kept as they
        // are.
        extraList.AddRange(playerEntity.character.Customization.elementIds);
        extraList.AddRange(modeParameters.extraCustomizationItems.elementIds);

        newCustomization.elementIds = extraList.ToArray();

        playerEntity.AvatarState.avatar.Geometry.GeometryCustomization.RefreshLook(newCustomization);
        playerEntity.AvatarState.avatar.Geometry.RefreshBodyRenderers();

        playerEntity.AvatarState.avatar.OnSetupReady?.Invoke();

        ((HeroGeometry)playerEntity.AvatarState.avatar.Geometry).autoCheerAtEndGame = false;
      }

      // Advances WAIT→READY, and READY then triggers COUNTDOWN.
      GameManagers.Match.NextState();
    }

    private IEnumerator _StartCountdown()
    {
      // this is the earliest point to start as everything within the game like UI and entities
      // are now created and ready to be informed of a state change
      yield return null;

      // A 3-second countdown; its 0 tick in _OnTimerTick switches to PLAY.
      _manager.Timer.RunCountdown(3);
    }

    // add an extra layer of indirection here before loading the map
    private IEnumerator _StartMapSequence()
    {
      // allow one more frame for the message to propagate to all game components

      yield return null;

      _manager.SetState(MatchManager.State.LOAD);
    }

    private void _MatchAssetsLoaded(UnityEngine.Object assetObject)
    {
      // switch to game state
      GameState<GameStateMatch>.Activate();
    }


    protected void _StopMatch(MatchMode.MatchResult result)
    {
      // Guards against repeat EndMatch calls restarting the end sequence and its coroutine.
      if (_manager.GetState() != MatchManager.State.END)
      {
        _manager.SetState(MatchManager.State.END);
      }
    }

    protected virtual IEnumerator _RespawnPlayer(AvatarState playerState)
    {
      // A fixed 3-second delay, then a forced revive that costs no life.
      yield return new WaitForSeconds(3);

      Respawn(playerState, true, 1f);
    }

    protected virtual IEnumerator _EndGame()
    {
      // clear HUD

      if (Menu<GameHUD>.IsOpen())
      {
        SimpleMenu<GameHUD>.Hide();
      }

      yield return new WaitForSeconds(endGamePreClearDelay * 0.25f);


      // leave the game

      var players = GameManagers.Room.FindPlayers((p) =>
      {
        return true;
      });
      // Iterating in reverse keeps the loop valid if PlayerLeave shrinks the list.
      for (int i = players.Count - 1; i >= 0; i--)
      {
        // Make the player leave from the room
        GameManagers.Room.PlayerLeave(players[i]);
      }


      VideoManager.Instance.LoadingScreenContent = null;

      // Set only by the loot-sequence callback; without loot, the method goes straight to RESET.
      bool _cutsceneEnded = false;

      if (_itemDispatchListener.GetItems().Count > 0)
      {
        // hide the loading screen

        if (Menu<LoadingScreenMenu>.IsOpen())
        {
          FadeMenu<LoadingScreenMenu>.Hide();
        }


        StartCoroutine(_LootSequence(() => { _cutsceneEnded = true; }));
        yield return new WaitUntil(() => { return _cutsceneEnded; });
      }

      // show it again for the next sequence
      FadeMenu<LoadingScreenMenu>.Show();

      GameManagers.Match.SetState(MatchManager.State.RESET);


      FadeMenu<LoadingScreenMenu>.FadeOut(1);
    }

    protected virtual void _OnItemAdded(Item item, int quantity)
    {

    }

    protected virtual void _OnItemRemoved(Item item, int quantity)
    {

    }

    // Handle mode specific events from server
    protected override void _OnModeEvent(int eventId, IEventData data)
    {
      base._OnModeEvent(eventId, data);

      switch (eventId)
      {
        case e_lifePoolCount:
          {
            // Sets the count from the received value; a non-IntEventData payload throws here.
            LifePoolCount = (data as IntEventData).value;
            break;
          }

        case e_matchResult:
          {
            _result = (MatchResult)(data as IntEventData).value;
            break;
          }
      }
    }

    public bool IsUsingThirdPersonView()
    {
      return true;
    }
  }
}
