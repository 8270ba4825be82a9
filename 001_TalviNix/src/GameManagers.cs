/*
 * Holds one static, settable reference per game-wide manager. Managers assign themselves there, as
 * EventsManager does in Awake, and other code reads them.
 */
using TalviNix.Assets;
using TalviNix.Progression;
using TalviNix.LevelUp;
using TalviNix.Mimics;
using TalviNix.AnalyticsManager;
using UnityEngine;
using TalviNix.Inventory;
using TalviNix.StatsAndAwards;

namespace TalviNix
{
    /// <summary>
    /// Plain auto-properties with no checks. A read before assignment, or after
    /// EventsManager.OnDestroy clears Events, returns null.
    /// </summary>
    public class GameManagers
    {
        public static PlatformManager Platform { get; set; }
        public static AvatarsDatabase Avatars { get; set; }
        public static ProgressionManager Progression { get; set; }
        public static IGameRoomManager Room { get; set; }
        public static ICharacterManager Characters { get; set; }
        public static IActorManager Actors { get; set; }
        public static GameModeManager ModeManager { get; set; }
        public static IMatchManager Match { get; set; }
        public static GameFxManager Fx { get; set; }
        public static SoundManager Sound { get; set; }
        public static EventsManager Events { get; set; }
        public static IAwardsManager Awards { get;  set; }
        public static IScoreManager Score { get; set; }
        public static ICustomParamsManager CustomParams { get; set; }
        public static ItemInventory Inventory { get; set; }
        public static TargetManager Targeting { get; set; }
        public static AnalyticsManager.AnalyticsManager Analytics { get; set; }
        public static MimicsManager Mimics { get; set; }
        public static LevelUpManager LevelUp { get; set; }
        public static PlayFabManager PlayFab { get; set; }

    }

    /// <summary>
    /// Adds no members; it only closes PrefabSpawner's generic parameter over its own type.
    /// </summary>
    public class GameManagerSpawner : PrefabSpawner<GameManagerSpawner> 
    {
    }

}
