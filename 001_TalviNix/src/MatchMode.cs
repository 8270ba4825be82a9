/*
 * Serves as the base for a game mode component. It holds the mode's parameters, map list and
 * packed assets, keeps a registry of spawn points per faction, stores game sequences per match
 * state and records the match result. Awake fetches the sibling IMatchManager. Start requires an
 * IEventsRelay on the same object, opens its MODE channel and routes those events to _OnModeEvent.
 * The static Parameters and MapList accessors reach the active mode through GameManagers.Match
 * rather than this instance, and most gameplay hooks are virtual with empty, false or null
 * defaults for subclasses to replace.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Assets;

namespace TalviNix
{

public class MatchMode : MonoBehaviour, IEventParameters {
    public enum MatchResult {
        HERO_WIN,
        BOSS_WIN,
        NONE
    }

    [Header("Game Parameters")]
    [SerializeField]
    protected GameParameters parameters;

    [SerializeField]
    [Header("Mode parameters")]
    protected GameModeParameters modeParameters;

    [Header("Packed assets")]
    public PackedAsset assets;

	[SerializeField]
	[Header("Maps")]
	protected string lobbyMap;
	public string gameMapPrefix;
    public string hostMapPrefix;
    [SerializeField]
    protected GameMapList mapList;

    /// <summary>
    /// Taken from the same GameObject in Awake.
    /// </summary>
    protected IMatchManager _manager; // parent manager
    /// <summary>
    /// Created lazily by the first RegisterPlayerSpawner call.
    /// </summary>
    protected Dictionary<PlayerFaction, List<SpawnPoint>> _spawnPoints;
    /// <summary>
    /// Created lazily by AddStateSequence; a sequence added twice appears twice in its list.
    /// </summary>
    protected Dictionary<MatchManager.State, List<IGameSequence>> _stateSequences;
    protected MapManager _mapManager;

    protected IEventsRelay _eventsRelay;
    protected IEventsRelayChannel _modeEventsChannel;

    /// <summary>
    /// Stays NONE until set, and the faction getters also read NONE as a draw.
    /// </summary>
    protected MatchResult _result = MatchResult.NONE;

    public MatchResult Result {
        get { return _result; }
        set { _result = value; }
    }

	public virtual string LobbyMap { get { return lobbyMap; } }

    public static GameParameters Parameters {
        get {
            if (GameManagers.Match != null) {
                // Hands out a shallow copy of the active mode's parameters, and falls back to the
                // shared object itself only when the copy is null.
                return (GameParameters)GameManagers.Match.Mode.parameters.GetShallowCopy() ?? GameManagers.Match.Mode.parameters;
            }
            return null;
        }
    }

    public static GameMapList MapList {
        get {
            if (GameManagers.Match != null) {
                return GameManagers.Match.Mode.mapList;
            }
            return null;
        }
    }
    
    public IMatchManager Manager { get { return _manager; } }
    public MapManager MapManager { get { return _mapManager; } set { _mapManager = value; } }

    public virtual IEventData GetEventData(int eventId) {
        return null;
    }
    
    // returns all scenes that need to be loaded, order is array index order 
	public virtual string[] GetSelectedScenes(int index) {
        // -1 is the unselected map index used by MatchManager, and it yields null rather than an
        // empty array.
        if (index == -1) { return null; }
        
        var sceneNames = new List<string>();
        // For example, index 2 gives gameMapPrefix plus "2" first and, on the master only,
        // hostMapPrefix plus "2" second, and this array order is the load order.
        sceneNames.Add(gameMapPrefix + index);
        if (GameManagers.Match.IsMaster()) {
            sceneNames.Add(hostMapPrefix + index);
        }
        return sceneNames.ToArray();
    }

	public virtual void RegisterPlayerSpawner(SpawnPoint sp) {
        if (_spawnPoints == null) {
            _spawnPoints = new Dictionary<PlayerFaction, List<SpawnPoint>>();
        }

        List<SpawnPoint> spawnPoints = null;
        // Lists are kept per faction, so overlap is checked only among spawns of the same
        // playerType.
        if (!_spawnPoints.TryGetValue(sp.playerType, out spawnPoints)) {
            spawnPoints = new List<SpawnPoint>();
            _spawnPoints.Add(sp.playerType, spawnPoints);
        }

        if (!sp.ignorePositionOverlap) {
            // Unity's Vector3 equality treats positions within a tiny tolerance as equal, so a
            // second spawn at the same spot is dropped silently.
            SpawnPoint existingSpawn = spawnPoints.Find(x => x.transform.position == sp.transform.position);
            if (existingSpawn != null) {
                return;
            }
        }

        spawnPoints.Add(sp);
	}

	public virtual void UnregisterPlayerSpawner(SpawnPoint sp) {
        // Nothing happens if no spawn was ever registered or the faction has no list, and
        // List.Remove drops only the first match.
        if (_spawnPoints != null) {
            List<SpawnPoint> spawnPoints = null;
            if (_spawnPoints.TryGetValue(sp.playerType, out spawnPoints)) {
                spawnPoints.Remove(sp);
            }
        }
	}

    // this should return an un marked spawn point that is not busy
	public virtual SpawnPoint GetStartSpawnPoint(PlayerEntity player) {
        return null;
    }

    public virtual SpawnPoint GetSpawnPoint(PlayerEntity player) {
        return null;
    }

    // Useful for abilities that require searching for a spawn point. Look for unmarked spawn points first,
    // if none are found then use a random marked spawn point.
    // Params to ensure a spawn point is found:
    // minDistFromCentre = 0
    // maxDistFromCentre = float.MaxValue
    public virtual SpawnPoint GetSpawnPoint(PlayerFaction type, Vector3 centre, float minDistFromCentre, float maxDistFromCentre, bool markAsBusy = true, bool getRandomIfNoneFound = true) {
        List<SpawnPoint> spawnPoints = null;
        // Looks up the faction's points, filters them by distance, prefers points that are not
        // Busy, picks one uniformly with Random.Range (whose int upper bound is exclusive) and
        // optionally marks it busy.
        if (_spawnPoints.TryGetValue(type, out spawnPoints) && spawnPoints.Count > 0) {
            // build a filtered list of spawn points based on the minMaxDistance params
            List<SpawnPoint> filteredSpawnPoints = new List<SpawnPoint>();
            foreach (var sp in spawnPoints) {
                float distFromCentre = Vector3.Distance(centre, sp.transform.position);
                // Both bounds are exclusive, so a point at exactly minDistFromCentre or
                // maxDistFromCentre is left out.
                if (distFromCentre > minDistFromCentre && distFromCentre < maxDistFromCentre) {
                    filteredSpawnPoints.Add(sp);
                }
            }

            // if there are any then try to find unmarked spawn points first, then fallback to marked
            if (filteredSpawnPoints.Count > 0) {
                // first find unmarked spawn point
                List<SpawnPoint> unmarkedSpawnPoints = new List<SpawnPoint>();
                foreach (var sp in filteredSpawnPoints) {
                    if (!sp.Busy) {
                        unmarkedSpawnPoints.Add(sp);
                    }
                }

                SpawnPoint chosenSp = null;
                // For example, 3 points in range with 1 not Busy returns that one; with all 3
                // Busy, any of the 3 can be returned.
                if (unmarkedSpawnPoints.Count > 0) {
                    chosenSp = unmarkedSpawnPoints[UnityEngine.Random.Range(0, unmarkedSpawnPoints.Count)];
                }
                else {
                    chosenSp = filteredSpawnPoints[UnityEngine.Random.Range(0, filteredSpawnPoints.Count)];
                }

                // The point is marked even when it was already Busy.
                if (markAsBusy) {
                    chosenSp.MarkBusy();
                }
                return chosenSp;
            }
            else if (getRandomIfNoneFound) {
                return GetRandomSpawnPoint(type, markAsBusy);
            }
        }

        // Also reached when no point is in range and getRandomIfNoneFound is false; both cases log
        // this message and return null.
        Debug.LogErrorFormat("Spawn points of type {0} don't exist!", type.ToString());

        return null;
    }
    
    // randomly returns a spawn point of the given type on the match map
    public virtual SpawnPoint GetRandomSpawnPoint(PlayerFaction type, bool markAsBusy = true) {
        List<SpawnPoint> spawnPoints = null;

        // Makes the same Busy-first choice as above, without any distance filter; an empty list
        // counts as missing.
        if (_spawnPoints.TryGetValue(type, out spawnPoints) && spawnPoints.Count > 0) {
            // filter out busy spawn points
            List<SpawnPoint> nonBusySps = new List<SpawnPoint>();
            foreach (var sp in spawnPoints) {
                if (!sp.Busy) {
                    nonBusySps.Add(sp);
                }
            }

            SpawnPoint chosenSp = null;
            if (nonBusySps.Count > 0) {
                // select a random non busy spawn point
                chosenSp = nonBusySps[UnityEngine.Random.Range(0, nonBusySps.Count)];
            }
            else {
                // select a random spawn point
                chosenSp = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)];
            }
            
            if (markAsBusy) {
                chosenSp.MarkBusy();
            }
            return chosenSp;
        }
        else {
            Debug.LogErrorFormat("Spawn points of type {0} don't exist!", type.ToString());
        }

        return null;
    }

    // returns a list of spawn points
    public virtual List<SpawnPoint> GetSpawnPoints(PlayerFaction type, bool sortZposition = true) {
        List<SpawnPoint> spawnPoints = null;
        
        if (_spawnPoints.TryGetValue(type, out spawnPoints) && spawnPoints.Count > 0) {
            // The negated comparison sorts by descending z, so z values 1, 5, 3 become 5, 3, 1.
            // The stored list itself is sorted and returned, so the order persists and any edits
            // by the caller change the registry.
            if (sortZposition) {
                // sort the list by z coord
                spawnPoints.Sort((SpawnPoint x, SpawnPoint y) => -x.transform.position.z.CompareTo(y.transform.position.z));
            }
            return spawnPoints;
        }
        else {
            Debug.LogErrorFormat("Spawn points of type {0} don't exist!", type.ToString());
        }

        return null;
    }

    public virtual bool CanRequestRespawn(AvatarState playerState) {
        return false;
    }

    // returns true if respawn was successful
    public virtual bool Respawn(AvatarState playerState, bool force = false, float hpRatio = 1f) {
        return false;
    }

    public virtual void PlayerKilled(AvatarState playerState) {
    }

    public virtual void PauseMatch() {
    }

    public virtual void EndMatch(MatchResult result) {
    }

    public virtual int GetWinningTeam() {
        return 0;
    }

    public PlayerFaction GetWinningFaction() {
        switch(_result) {
            case MatchResult.HERO_WIN: { return PlayerFaction.HERO; }
            case MatchResult.BOSS_WIN: { return PlayerFaction.BOSS; }
            // return NONE on a draw
            default: { return PlayerFaction.NONE; }
        }
    }

    public PlayerFaction GetLosingFaction() {
        switch(_result) {
            case MatchResult.HERO_WIN: { return PlayerFaction.BOSS; }
            case MatchResult.BOSS_WIN: { return PlayerFaction.HERO; }
            // return NONE on a draw
            default: { return PlayerFaction.NONE; }
        }
    }

    public virtual void AddStateSequence(MatchManager.State state, IGameSequence sequence) {
        // A null sequence is ignored rather than stored.
        if (sequence == null) {
            return;
        }

        if (_stateSequences == null) {
            _stateSequences = new Dictionary<MatchManager.State, List<IGameSequence>>();
        }

        List<IGameSequence> sequences;
        if (!_stateSequences.TryGetValue(state, out sequences)) {
            sequences = new List<IGameSequence>();
            _stateSequences[state] = sequences;
        }
        sequences.Add(sequence);
    }

    public virtual void RemoveStateSequence(MatchManager.State state, IGameSequence sequence) {
        if (sequence == null) {
            return;
        }
        
        // There is nothing to remove before the first AddStateSequence, and List.Remove drops only
        // one occurrence.
        if (_stateSequences == null) {
            return;
        }

        List<IGameSequence> sequences;
        if (_stateSequences.TryGetValue(state, out sequences)) {
            sequences.Remove(sequence);
        }
    }

    public virtual GameMap GetMapData(string mapName) {
        // Reads the static MapList, which comes from the active mode through GameManagers.Match
        // rather than from this instance's mapList.
        return MapList[mapName];
    }

    public virtual void ClearMatchEntities() {
        GameManagers.Characters.DestroyCharacters();
        GameManagers.Actors.DestroyAll();
        GameFxManager.ResetIds();
        EntityIdentity.ResetIds();
        GameObjectsLibrary.Clear();
    }

    protected virtual void Awake() {
        // Resolved in Awake, before any Start runs, so Manager is already set when Start methods
        // execute.
        _manager = GetComponent<IMatchManager>();
    }
    
    // Use this for initialization
    protected virtual void Start() {
        _eventsRelay = GetComponent<IEventsRelay>();
        // Requires an IEventsRelay on the same GameObject; the subscription routes every MODE
        // event to the virtual _OnModeEvent.
        _modeEventsChannel = _eventsRelay.AddChannel(GameEvents.MODE);
        _modeEventsChannel.AddListener(_OnModeEvent);
    }

    protected virtual void OnDestroy() {
        // The object library is also cleared here, so destroying the mode empties it even without
        // ClearMatchEntities.
        GameObjectsLibrary.Clear();
    }

    /// <summary>
    /// Empty in the base class; subclasses override it to react to MODE channel events.
    /// </summary>
    protected virtual void _OnModeEvent(int eventId, IEventData data) {
    }
}
}
