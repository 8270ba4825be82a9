/*
 * Keeps the lobby's lock visuals in line with the room and exposes the lock settings held in the
 * custom parameters. LocksConfig, BossLocked and HeroLocked find their parameters by tag on first
 * use and cache them. UpdateLocks reads the room's slots directly.
 */
using TalviNix.CustomParameters;
using UnityEngine;

namespace TalviNix
{
    public class LobbyLocksManager : MonoBehaviour
    {
        private LobbyLocksConfig _locksCfg;

        private ISerialisedModifiableParam _bossLockedParam;
        private ISerialisedModifiableParam _heroLockedParam;

        [Header("References")]
        public GameObject bossLockObject;
        public GameObject[] heroLocksObject;
        
        //Propeties
        public LobbyLocksConfig LocksConfig
        {
            // Scans every parameter without breaking, so the match with the lowest index wins. If
            // none is found, it caches a new default config, which is not registered anywhere.
            get
            {
                if (_locksCfg != null)
                    return _locksCfg;
                else
                {
                    for (int i = GameManagers.CustomParams.SerialisedModifiables.Count - 1; i >= 0; --i)
                    {
                        if (GameManagers.CustomParams.SerialisedModifiables[i].HostNameTag.Equals(LobbyLocksConfig.c_lobbyLocksConfigName))
                            _locksCfg = GameManagers.CustomParams.SerialisedModifiables[i].WorkContainer as LobbyLocksConfig;
                    }

                    if (_locksCfg == null)
                        _locksCfg = new LobbyLocksConfig();

                    return _locksCfg;
                }
            }
        }

        public bool BossLocked
        {
            get
            {
                if (_bossLockedParam == null)
                    _SeekBossParam();

                return ((SerialisedModifiableBool)_bossLockedParam).Value;
            }
            // Uses the cached parameter without searching, so the getter must be read first;
            // otherwise the cast of null fails on assignment.
            set
            {
                var _castParam = (SerialisedModifiableBool)_bossLockedParam;
                _castParam.Value = value;
            }
        }

        public int HeroLocked
        {
            get
            {
                if (_heroLockedParam == null)
                    _SeekHeroParam();

                return ((SerialisedModifiableInt)_heroLockedParam).Value;
            }
            set
            {
                var _castParam = (SerialisedModifiableInt)_heroLockedParam;
                _castParam.Value = value;
            }
        }

        /// <summary>
        /// Matches on field tag only, and the lowest index wins. The field stays null when no
        /// parameter is found.
        /// </summary>
        private void _SeekBossParam()
        {
            for (int i = GameManagers.CustomParams.SerialisedModifiables.Count - 1; i >= 0; --i)
            {
                if (GameManagers.CustomParams.SerialisedModifiables[i].FieldNameTag.Equals("LLockBoss"))
                    _bossLockedParam = GameManagers.CustomParams.SerialisedModifiables[i];
            }
        }

        private void _SeekHeroParam()
        {
            for (int i = GameManagers.CustomParams.SerialisedModifiables.Count - 1; i >= 0; --i)
            {
                if (GameManagers.CustomParams.SerialisedModifiables[i].FieldNameTag.Equals("LLockHero"))
                    _heroLockedParam = GameManagers.CustomParams.SerialisedModifiables[i];
            }
        }

        //Methods
        public void UpdateLocks()
        {
            // heroLock counts hero slots open to players. The loop hides that many lock objects
            // from the front and shows the rest; for example, 6 objects with heroLock 4 leaves
            // objects 0–3 hidden and 4–5 shown.
            bool bossLock = (GameManagers.Room.GetSlotsCount(s => s.Faction == PlayerFaction.BOSS && s.Slot.onlyForBots) > 0);
            int heroLock = (GameManagers.Room.GetSlotsCount(s => s.Faction == PlayerFaction.HERO && !s.Slot.onlyForBots));

            bossLockObject.SetActive(bossLock);

            for (int i = 0; i < heroLocksObject.Length; ++i)
            {
                heroLocksObject[i].SetActive(heroLock <= 0);
                --heroLock;
            }
        }


        //Nested classes
        public class LobbyLocksConfig
            : IModifiableContainer
        {

            /// <summary>
            /// "LLockBoss" is the field tag _SeekBossParam looks for, and "LLockHero" below is the
            /// one _SeekHeroParam looks for.
            /// </summary>
            [BoolModifiableParam("LLockBoss", true)]
            public bool bossLocked; // Should boss slot be locked?

            [IntModifiableParam("LLockHero", 0, 6, 1, true)]
            public int heroLocked; // Hero slot lock count, 0 to 6

            public const string c_lobbyLocksConfigName = "LobbyLocksCfg";

            //runtime
            private bool _isCopy;
            private LobbyLocksConfig _safeCopy;

            //Properties
            public bool IsCopy { get { return _isCopy; } }
            public string ContainerName { get { return c_lobbyLocksConfigName; } }

            //Methods
            public void CreateShallowCopy()
            {
                // The clone shares reference fields with the original. The copy is marked IsCopy
                // and points to itself, while the original stays marked as not a copy.
                _safeCopy = MemberwiseClone() as LobbyLocksConfig;
                _isCopy = false;
                _safeCopy._isCopy = false;
                _safeCopy._isCopy = true;
                _safeCopy._safeCopy = _safeCopy;
            }

            public void DestroyShallowCopy()
            {
                _safeCopy = null;
            }

            public IModifiableContainer GetShallowCopy()
            {
                return _safeCopy;
            }
        }
    }
}
