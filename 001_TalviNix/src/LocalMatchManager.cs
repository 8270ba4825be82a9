/*
 * Implements the match manager interface for local play by forwarding state, transition, join and
 * map-selection calls to the MatchManager component on the same GameObject. Awake makes it the
 * global GameManagers.Match, keeps it across scene loads, and routes the MatchManager's state
 * changes into its own event, whose add accessor removes a handler before adding it. It always
 * reports itself as master, and its console commands mark every room player ready and then select
 * a map by index or by name.
 */
using System;
using UnityEngine;
using TalviNix.Assets;
using TalviNix.DevCon;

namespace TalviNix
{
    public class LocalMatchManager : MonoBehaviour, IMatchManager
    {
        #region Monobehaviour
        private MatchManager _manager;
        private MatchMode _mode;
        private GameTimer _timer;

        /// <summary>
        /// The plain assignment replaces any state-change handler the MatchManager already held, so
        /// every state change goes through _OnStateChanged.
        /// </summary>
        private void Awake()
        {
            GameManagers.Match = this;

            DontDestroyOnLoad(gameObject);

            _manager = GetComponent<MatchManager>();
            _manager.OnStateChanged = _OnStateChanged;

            gameObject.AddComponent<EventsRelay>();
        }

        private void Start()
        {
            DevConsole.Instance.RegisterProvider(this);
        }

        private void OnDestroy()
        {
            GameManagers.Match = null;
            DevConsole.Instance.UnregisterProvider(this);
        }

        #endregion

        #region Local properties

        /// <summary>
        /// Looked up lazily on the same GameObject and cached once found; while none is present,
        /// each access looks again.
        /// </summary>
        public MatchMode Mode
        {
            get
            {
                if (_mode == null)
                {
                    _mode = GetComponent<MatchMode>();
                }
                return _mode;
            }
        }

        public GameTimer Timer
        {
            get
            {
                if (_timer == null)
                {
                    _timer = GetComponent<GameTimer>();
                }
                return _timer;
            }
        }

        #endregion

        #region IMatchManager

        /// <summary>
        /// Always true, so every IsMaster check made against this manager takes the master branch.
        /// </summary>
        public bool IsMaster()
        {
            return true;
        }

        public void SetState(MatchManager.State state)
        {
            _manager.SetState(state);
        }

        public MatchManager.State GetState()
        {
            return _manager.state;
        }

        /// <summary>
        /// With no separate server, the server state is the local state.
        /// </summary>
        public MatchManager.State GetStateServer()
        {
            return _manager.state;
        }

        /// <summary>
        /// AddValidTransitions maps to AddStateTransition, while AddTransition below maps to
        /// AddImmediateTransition.
        /// </summary>
        public void AddValidTransitions(MatchManager.State state, params MatchManager.State[] nextStates)
        {
            _manager.AddStateTransition(state, nextStates);
        }

        public void AddTransition(MatchManager.State srcState, MatchManager.State dstState)
        {
            _manager.AddImmediateTransition(srcState, dstState);
        }

        public void NextState()
        {
            _manager.Transition();
        }

        public void AddValidJoinableState(MatchManager.State state, bool lateJoin)
        {
            _manager.AddValidJoinableState(state, lateJoin);
        }

        public void RemoveValidJoinableState(MatchManager.State state)
        {
            _manager.RemoveValidJoinableState(state);
        }

        public bool IsStateJoinable(MatchManager.State state, out bool lateJoin)
        {
            return _manager.IsStateJoinable(state, out lateJoin);
        }

        public void AddMapSelectCallback(Action<int> callback)
        {
            _manager.selectMapCallback += callback;
        }

        public void RemoveMapSelectCallback(Action<int> callback)
        {
            _manager.selectMapCallback -= callback;
        }

        /// <summary>
        /// The index is remembered before forwarding, so GetMapSelectionIndex can still report it
        /// while MatchManager's own index is -1.
        /// </summary>
        public void SelectMap(int index)
        {
            _lastSelectedMapIndex = index;
            _manager.SelectMap(index);
        }

        private int _lastSelectedMapIndex = -1;
        
        public bool IsMapSelected()
        {
            return _manager.IsMapSelected();
        }

        public string[] GetSelectedMapList()
        {
            return Mode.GetSelectedScenes(GetMapSelectionIndex());
        }

        /// <summary>
        /// After SelectMap(3), if the manager's index reads -1, this returns 3; before any
        /// selection it returns -1.
        /// </summary>
        public int GetMapSelectionIndex()
        {
            if (_manager.selectedMapIndex == -1)
            {
                return _lastSelectedMapIndex;
            }

            return _manager.selectedMapIndex;
        }

        /// <summary>
        /// Returns null when no map index is known; otherwise the index is looked up in
        /// SceneManager's game scene list.
        /// </summary>
        public GameMap GetSelectedMapData()
        {
            if (GetMapSelectionIndex() != -1)
            {
                return Mode.GetMapData(SceneManager.Instance.gameScenes[GetMapSelectionIndex()]);
            }
            return null;
        }

		#endregion

		#region Events

		private event MatchStateChangeHandler _OnStateChangedEvent;

        /// <summary>
        /// Removing before adding keeps one subscription per handler: adding the same handler twice
        /// still calls it once per state change.
        /// </summary>
        public event MatchStateChangeHandler OnStateChanged
        {
            add
            {
                _OnStateChangedEvent -= value;
                _OnStateChangedEvent += value;
            }
            remove { _OnStateChangedEvent -= value; }
        }

        private void _OnStateChanged(MatchManager.State state)
        {
            if (_OnStateChangedEvent != null)
            {
                _OnStateChangedEvent(state);
            }
        }
        #endregion

        #region DevConsole

        /// <summary>
        /// Refuses to start, with a logged error, unless the room has at least one BOSS player and
        /// at least one HERO player. It then marks every player ready before selecting the map.
        /// </summary>
        [ConsoleCmd]
        public static void PlayMapIdx(int idx)
        {
            var hasBoss = false;
            var hasVikings = false;
            for (var i = 0; i < GameManagers.Room.GetPlayerCount(); i++)
            {
                if (GameManagers.Room.GetPlayer(i).Faction == PlayerFaction.BOSS)
                {
                    hasBoss = true;
                }

                if (GameManagers.Room.GetPlayer(i).Faction == PlayerFaction.HERO)
                {
                    hasVikings = true;
                }
            }

            if (!hasBoss)
            {
                Debug.LogError("No Boss player present");
                return;
            }

            if (!hasVikings)
            {
                Debug.LogError("No Viking player present");
                return;
            }

            // all players ready
            for (var i = 0; i < GameManagers.Room.GetPlayerCount(); i++)
            {
                GameManagers.Room.SetPlayerReady(GameManagers.Room.GetPlayer(i), true);
            }

            GameManagers.Match.SelectMap(idx);
        }

        /// <summary>
        /// Matches a case-insensitive substring of the scene names, and the first matching index
        /// wins.
        /// </summary>
        [ConsoleCmd]
        public static void PlayMap(string name)
        {
            var arr = TalviNix.Assets.SceneManager.Instance.gameScenes;
            for (var i = 0; i < arr.Count; ++i)
            {
                if (arr[i].ToLower().Contains(name.ToLower()))
                {
                    PlayMapIdx(i);
                    return;
                }
            }

            Debug.LogError("No such map present");
        }
        #endregion

        #region IMatchManager implementation

        /// <summary>
        /// Asks MapList for four maps, passing the current selection index, which may be -1.
        /// </summary>
        public int[] GetNextMapsList()
        {
            return MatchMode.MapList.GetRandomMaps(4, GameManagers.Match.GetMapSelectionIndex());
        }

        #endregion
    }
}
