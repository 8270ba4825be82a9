/*
 * Publishes itself through a static Instance and records the boss player's avatar configuration
 * once the match enters PLAY. It subscribes to match state changes in Start, but only if a match
 * manager exists at that moment, and it unsubscribes on destroy. Other states are ignored.
 */
using UnityEngine;

namespace TalviNix.Utils
{
    public class Cutscene_BossWinHelper : MonoBehaviour
    {
        public static Cutscene_BossWinHelper Instance;
        public GameObject folder;

        public GameObject OverridenGeometry
        {
            get; protected set;
        }
        public BossAvatarConfiguration BossAvatarConfig
        {
            get; protected set;
        }

        private void Awake()
        {
            // Each Awake overwrites Instance, so the most recently awoken helper is the one
            // returned.
            Instance = this;
        }

        private void Start()
        {
            if (GameManagers.Match != null)
            {
                GameManagers.Match.OnStateChanged += Match_OnStateChanged;
            }
        }
        private void OnDestroy()
        {
            if (GameManagers.Match != null)
            {
                GameManagers.Match.OnStateChanged -= Match_OnStateChanged;
            }
        }
        private void Match_OnStateChanged(MatchManager.State state)
        {
            switch (state)
            {
                case MatchManager.State.PLAY:

                    IGameRoomPlayer bossPlayer = GameManagers.Room.FindPlayer(p => p.Faction == PlayerFaction.BOSS);

                    if (bossPlayer != null)
                    {
                        IPlayerCharacter pchar = GameManagers.Characters.GetPlayerCharacter(bossPlayer);

                        if (pchar != null)
                        {
                             // The 'as' cast leaves BossAvatarConfig null when the configuration
                             // is of another type. A missing boss player or character leaves the
                             // previous value in place.
                             BossAvatarConfig = pchar.GameConfiguration as BossAvatarConfiguration;
                        }
                    }

                    break;
            }
        }
    }
}
