/*
 * Sends the host back to the menu game state during match setup. This happens after enough session
 * and setup time, when either the last match fails a damage check or a rolled number of matches
 * has ended. GetAction creates a LeaveServerAction hooked to the mimic update tick and match state
 * changes until the mimics are disposed. Match_OnStateChanged marks the start of setup, clears the
 * _hostOk latch at PLAY and counts down matches at END. Run waits for the lobby menu, award data
 * and both minimum times, then evaluates the exit once per setup.
 */
using TalviNix.Game;
using TalviNix.StatsAndAwards;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix.Mimics
{
	[CreateAssetMenu(fileName = "PlayerMimicBehaviorCloseServer", menuName = "TalviNix/Config/Game/Mimics/PlayerMimicBehaviorCloseServer")]
	public class PlayerMimicBehaviorCloseServer : PlayerMimicBehaviorBase
	{
        [Header("Parameters")]
        public float dontCloseForAtLeast = 300;
        public float closeAfterSetupTime = 5;
        public int minNumberOfMatches = 15;
        /// <summary>
        /// Drawn with the int Random.Range, which excludes the max, so 15 and 25 give a budget of
        /// 15 to 24 matches.
        /// </summary>
        public int maxNumberOfMatches = 25;

        public class LeaveServerAction : PlayerActionBase
        {
            private MimicPlayerData _mimicPlayer;
            private PlayerMimicBehaviorCloseServer _behaviorData;
            private float _timeStarted;
            private float _setupStartTime;
            /// <summary>
            /// Latch: once set, Run does nothing until the next PLAY state clears it, so the check
            /// runs at most once per setup.
            /// </summary>
            private bool _hostOk;
            private float _matchesRemaining;

            public LeaveServerAction(PlayerMimicBehaviorCloseServer behavior) : base(behavior)
            {
                _behaviorData = behavior;
                // Rolled once per action, so the budget covers the whole session, not one setup.
                _matchesRemaining = Random.Range(_behaviorData.minNumberOfMatches, _behaviorData.maxNumberOfMatches);
            }

            public override void Initialise(MimicPlayerData mimicPlayerData)
            {
                GameManagers.Mimics.OnMimicPlayerUpdate += Run;
                GameManagers.Mimics.OnDisposeMimics += Dispose;
                GameManagers.Match.OnStateChanged += Match_OnStateChanged;
                _timeStarted = Time.time;
                _mimicPlayer = mimicPlayerData;
            }

            public void Dispose()
            {
                GameManagers.Mimics.OnMimicPlayerUpdate -= Run;
                GameManagers.Mimics.OnDisposeMimics -= Dispose;
                GameManagers.Match.OnStateChanged -= Match_OnStateChanged;
            }

            private void Match_OnStateChanged(MatchManager.State state)
            {
                switch(state)
                {
                    case MatchManager.State.SETUP:
                        _setupStartTime = Time.time;
                        break;
                    case MatchManager.State.PLAY:
                        _hostOk = false;
                        break;
                    case MatchManager.State.END:
                        // Counted at each END. Run exits once the count reaches zero or below.
                        _matchesRemaining--;
                        break;
                }
            }

            public void Run()
            {
                if(_hostOk)
                {
                    return;
                }
                if(GameManagers.Match.GetStateServer() != MatchManager.State.SETUP)
                {
                    return;
                }
                if(Menu<LobbyMenu>.Instance == null)
                {
                    // While the lobby menu is absent, the setup clock is pushed to now.
                    _setupStartTime = Time.time;
                    return;
                }
                if(!GameManagers.Awards.AwardsDataReady)
                {
                    return;
                }
                if(Time.time - _timeStarted < _behaviorData.dontCloseForAtLeast)
                {
                    return;
                }
                // The setup must also last at least closeAfterSetupTime seconds, counted from when
                // the lobby menu is shown.
                if(Time.time - _setupStartTime < _behaviorData.closeAfterSetupTime)
                {
                    return;
                }
                _hostOk = CheckForValidHostMatch();
                // Example: with 3 matches left and a passing check, _hostOk stays true and nothing
                // more happens until the next PLAY.
                if(!_hostOk || _matchesRemaining <= 0)
                {
                    ExitServer();
                    // The latch is also set after exiting, so ExitServer is not called again on
                    // later updates.
                    _hostOk = true;
                    return;
                }
            }

            public void ExitServer()
            {
                GameState<GameStateMenu>.Activate();
            }

            public bool CheckForValidHostMatch()
            {
                // With no match result yet there is nothing to judge, so the host counts as valid.
                if(GameManagers.Match.Mode.Result == MatchMode.MatchResult.NONE)
                {
                    return true;
                }
                // Only human players local to this machine are checked. An empty list skips the
                // loop and returns false, which leads Run to exit.
                var localPlayers = GameManagers.Room.FindPlayers(p => p.IsHuman() && GameManagers.Room.IsLocal(p));
                for(int i=localPlayers.Count-1;i>=0;i--)
                {
                    PlayerGameplayStats pgs = GameManagers.Awards.Collector[localPlayers[i]];
                    // Only the presence of each damage stat object is tested, not its amount. The
                    // first local player holding any of the four stats makes the match valid.
                    var causedDamage = pgs.GetGameplayStat("CritAttack") as DamageDealtStat;
                    if(causedDamage != null)
                    {
                        return true;
                    }
                    causedDamage = pgs.GetGameplayStat("RangedAttack") as DamageDealtStat;
                    if (causedDamage != null)
                    {
                        return true;
                    }
                    causedDamage = pgs.GetGameplayStat("MeleeAttack") as DamageDealtStat;
                    if (causedDamage != null)
                    {
                        return true;
                    }
                    causedDamage = pgs.GetGameplayStat("IndirectDamage") as DamageDealtStat;
                    if (causedDamage != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override bool ForHostOnly()
        {
            return true;
        }

        public override bool IsUnique()
        {
            return true;
        }

        public override PlayerActionBase GetAction(MimicPlayerData mimicPlayerData)
        {
            LeaveServerAction action = new LeaveServerAction(this);
            action.Initialise(mimicPlayerData);
            return action;
        }
    }
}
