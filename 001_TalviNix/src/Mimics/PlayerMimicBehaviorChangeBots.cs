/*
 * Simulates a host who removes bots from the room during match setup, depending on who won the
 * last match. The ScriptableObject holds the chances, caps and delays. GetAction builds a
 * ChangeBotsAction whose Initialise hooks Run to the manager's update tick, Reset to match state
 * changes and Dispose to OnDisposeMimics. Reset drafts how many boss and hero removals to make,
 * and Run carries them out one at a time once the drafted delays have passed.
 */
using UnityEngine;

namespace TalviNix.Mimics
{
    [CreateAssetMenu(fileName = "PlayerMimicBehaviorChangeBots", menuName = "TalviNix/Config/Game/Mimics/PlayerMimicBehaviorChangeBots")]
    public class PlayerMimicBehaviorChangeBots : PlayerMimicBehaviorBase
    {
        public override bool ForHostOnly()
        {
            return true; //For now just host
        }

        public override bool IsUnique()
        {
            return true; //There can only be one
        }

        public override PlayerActionBase GetAction(MimicPlayerData mimicPlayerData)
        {
            ChangeBotsAction result = new ChangeBotsAction(this);
            result.Initialise(mimicPlayerData);
            return result;
        }
                
        /// <summary>
        /// A change is drafted when a roll exceeds the matching chance, so each value is the chance
        /// of no change; 0.5 gives an even split.
        /// </summary>
        [Header("Parameters")] 
        [Range(0f, 1f)] 
        public float changeBossChanceLoss = 0.5f;
        
        [Range(0f, 1f)] 
        public float changeBossChanceWin = 0.5f;
        
        [Range(0f, 1f)] 
        public float changeHeroChanceLoss = 0.5f;
        
        [Range(0f, 1f)] 
        public float changeHeroChanceWin = 0.5f;

        /// <summary>
        /// These are exclusive upper bounds for Unity's int Range: 2 drafts 0 or 1 boss removals,
        /// and 3 drafts 0 to 2 hero removals.
        /// </summary>
        public int maxBossChanges = 2;
        public int maxHeroChanges = 3;

        /// <summary>
        /// Seconds, counted from setup, before the first removal for each faction.
        /// </summary>
        public float minDelayAfterSetup = 4f;
        public float maxDelayAfterSetup = 15f;
        
        /// <summary>
        /// Bounds in seconds for the new delay drawn after each removal.
        /// </summary>
        public float minInterchageDelay = 1f;
        public float maxInterchageDelay = 2f;
        
        public class ChangeBotsAction : PlayerActionBase
        {
            private MimicPlayerData _mimicPlayer;
            PlayerMimicBehaviorChangeBots _behaviorData;

            private float _timeSinceSetup = 0f;
            private float _currentDelayHero = 0f;
            private float _currentDelayBoss = 0f;

            private int _currentHeroChanges = 0;
            private int _currentBossChanges = 0;

            private int _pendingHeroChanges = 0;
            private int _pendingBossChanges = 0;

            public ChangeBotsAction(PlayerMimicBehaviorChangeBots behavior) : base(behavior)
            {
                _behaviorData = behavior;
            }

            public override void Initialise(MimicPlayerData mimicPlayerData)
            {
                GameManagers.Mimics.OnMimicPlayerUpdate += Run;
                GameManagers.Mimics.OnDisposeMimics += Dispose;
                GameManagers.Match.OnStateChanged += Match_OnStateChanged;
                Reset();
                _pendingHeroChanges = 0;
                _pendingBossChanges = 0;
                _mimicPlayer = mimicPlayerData;
            }

            public void Run()
            {
                // Outside SETUP nothing happens. While the lobby menu is not up, the setup time
                // keeps moving to now, so the delays count from when the lobby appears.
                if (GameManagers.Match.GetStateServer() != MatchManager.State.SETUP)
                    return;

                if (LobbyMenu.Instance == null)
                {
                    _timeSinceSetup = Time.time;
                    return;
                }
                
                // Removals happen only while at least one player is not ready.
                if (GameManagers.Room.FindPlayer(p => !p.IsReady) == null)
                    return;
                
                // Each faction needs its own pending count and an elapsed delay, plus the other
                // faction's delay above zero. With delays drawn from 4 to 15 s, a boss delay of 6
                // s fires the first boss removal about 6 s into the lobby.
                if (_pendingBossChanges > 0 && Time.time - _timeSinceSetup > _currentDelayBoss && _currentDelayHero > 0f)
                {
                    _pendingBossChanges--;
                    ChangeBots(PlayerFaction.BOSS);
                    // The new delay is still compared with the time since setup, not the time
                    // since this removal.
                    _currentDelayBoss = Random.Range(_behaviorData.minInterchageDelay,_behaviorData.maxInterchageDelay);
                }

                if (_pendingHeroChanges > 0 && Time.time - _timeSinceSetup > _currentDelayHero && _currentDelayBoss > 0f)
                {
                    _pendingHeroChanges--;
                    ChangeBots(PlayerFaction.HERO);
                    _currentDelayHero = Random.Range(_behaviorData.minInterchageDelay,_behaviorData.maxInterchageDelay);
                }
                
            }

            public void Reset()
            {
                _timeSinceSetup = Time.time;
                // Called from Initialise and on each entry to SETUP, so each match's setup drafts
                // afresh.
                _currentDelayHero = Random.Range(_behaviorData.minDelayAfterSetup, _behaviorData.maxDelayAfterSetup);
                _currentDelayBoss = Random.Range(_behaviorData.minDelayAfterSetup, _behaviorData.maxDelayAfterSetup);

                _currentHeroChanges = 0;
                _currentBossChanges = 0;

                bool shouldChangeBoss = false;
                bool shouldChangeHero = false;
                
                var lost = GameManagers.Match.Mode.GetLosingFaction();

                // The winner uses its Win chance and the loser its Loss chance; with no losing
                // faction nothing is drafted, and pending counts are left as they were.
                switch (lost)
                {
                    case PlayerFaction.BOSS:
                           shouldChangeBoss= Random.value > _behaviorData.changeBossChanceLoss;
                           shouldChangeHero = Random.value > _behaviorData.changeHeroChanceWin;
                        break;
                    case PlayerFaction.HERO:
                        shouldChangeBoss = Random.value > _behaviorData.changeBossChanceWin;
                        shouldChangeHero = Random.value > _behaviorData.changeHeroChanceLoss;
                        break;
                    default:
                        break;
                }

                //Draft bot changes
                if(shouldChangeBoss)
                    _pendingBossChanges = Random.Range(0, _behaviorData.maxBossChanges);

                if(shouldChangeHero)
                    _pendingHeroChanges = Random.Range(0, _behaviorData.maxHeroChanges);
            }

            void Match_OnStateChanged(MatchManager.State state)
            {
                if(state == MatchManager.State.SETUP)
                    Reset();
            }

            /// <summary>
            /// Unsubscribes all three handlers; it runs from OnDisposeMimics, which StopMimics
            /// raises before clearing it.
            /// </summary>
            public void Dispose()
            {
                GameManagers.Mimics.OnMimicPlayerUpdate -= Run;
                GameManagers.Mimics.OnDisposeMimics -= Dispose;
                GameManagers.Match.OnStateChanged -= Match_OnStateChanged;
            }

            public void ChangeBots(PlayerFaction faction)
            {
                // NONE selects bots of every faction; removal runs back to front over the found
                // list.
                var botsAsList = GameManagers.Room.FindPlayers(p => p.IsBot() && (faction != PlayerFaction.NONE ? p.Faction == faction : true));

                for (int i = botsAsList.Count - 1; i >= 0; i--)
                    GameManagers.Room.PlayerLeave(botsAsList[i]);
            }
            
        }
    }
}
