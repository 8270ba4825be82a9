/*
 * Sets a mimic ready during match setup. It does so either once a human has been present long
 * enough, or a short delay after any player in the room is ready. Initialise rolls both durations
 * and hooks the action to the mimic update tick and match state changes. Entering SETUP or RESET
 * clears the mimic's ready state. Run keeps both clocks at now while the mimic has no slot, is
 * already ready or no human is in the room, and SetReady restarts them whenever it changes the
 * ready state.
 */
using UnityEngine;

namespace TalviNix.Mimics
{
	[CreateAssetMenu(fileName = "PlayerMimicBehaviorReady", menuName = "TalviNix/Config/Game/Mimics/PlayerMimicBehaviorReady")]
	public class PlayerMimicBehaviorReady : PlayerMimicBehaviorBase
	{
        [Header("Parameters")]
        public float setReadyMinDelay=3;
        public float setReadyMaxDelay=5;
        /// <summary>
        /// Range of how long a human must be present, with the mimic not ready, before the mimic
        /// readies whatever the others do.
        /// </summary>
        public float patienceMin=10;
        public float patienceMax=15;

        public class SetReadyAction : PlayerActionBase
        {
            private MimicPlayerData _mimicPlayer;
            private PlayerMimicBehaviorReady _behaviorData;
            private float _patienceTime;
            private float _readyTimeDelay;
            /// <summary>
            /// _lastPatienceReadyTime starts the patience wait; _lastAfterReadyTime starts the wait
            /// after another player readies.
            /// </summary>
            private float _lastPatienceReadyTime;
            private float _lastAfterReadyTime;

            public SetReadyAction(PlayerMimicBehaviorReady behReady) : base(behReady)
            {
                _behaviorData = behReady;
            }

            public override void Initialise(MimicPlayerData mimicPlayerData)
            {
                GameManagers.Mimics.OnMimicPlayerUpdate += Run;
                GameManagers.Mimics.OnDisposeMimics += Dispose;
                GameManagers.Match.OnStateChanged += Match_OnStateChanged;
                // Rolled here once. No other code in this class calls RefreshTimings, so the
                // durations carry over across setups.
                RefreshTimings();
                _mimicPlayer = mimicPlayerData;
            }

            private void Match_OnStateChanged(MatchManager.State state)
            {
                if(state == MatchManager.State.SETUP || state ==MatchManager.State.RESET)
                {
                    SetReady(false);
                }
            }

            public void Dispose()
            {
                GameManagers.Mimics.OnMimicPlayerUpdate -= Run;
                GameManagers.Mimics.OnDisposeMimics -= Dispose;
                GameManagers.Match.OnStateChanged -= Match_OnStateChanged;
            }

            public  void Run()
            {
                if(GameManagers.Match.GetStateServer() != MatchManager.State.SETUP)
                {
                    return;
                }

                if (_mimicPlayer.RoomPlayer == null)
                {
                    _lastAfterReadyTime = Time.time;
                    _lastPatienceReadyTime = Time.time;
                    return;
                }
                if(_mimicPlayer.RoomPlayer.IsReady)
                {
                    _lastAfterReadyTime = Time.time;
                    _lastPatienceReadyTime = Time.time;
                    return;
                }
                var humanPlayer = GameManagers.Room.FindPlayer(p => p.IsHuman());
                if (humanPlayer != null)
                {
                    // Patience is checked first. With patience 12 and a human present from t=30,
                    // the mimic readies at the first update after t=42.
                    if (Time.time - _lastPatienceReadyTime > _patienceTime)
                    {
                        SetReady(true);
                        return;
                    }
                }
                else
                {
                    _lastAfterReadyTime = Time.time;
                    _lastPatienceReadyTime = Time.time;
                    return;
                }
                // The mimic itself is not ready at this point, so any ready player found is
                // another player.
                var anyReady = GameManagers.Room.FindPlayer(p => p.IsReady);
                if(anyReady != null)
                {
                    // Example: delay 4, with the first ready player seen at t=50 (the clock was
                    // held at now until then), gives a ready at the first update after t=54.
                    if(Time.time-_lastAfterReadyTime > _readyTimeDelay)
                    {
                        SetReady(true);
                        return;
                    }
                }
                else
                {
                    // Holding this clock while nobody is ready makes the delay count from the
                    // first ready player seen.
                    _lastAfterReadyTime = Time.time;
                }
            }
            
            public void RefreshTimings()
            {
                _patienceTime = Random.Range(_behaviorData.patienceMin, _behaviorData.patienceMax);
                _readyTimeDelay= Random.Range(_behaviorData.setReadyMinDelay, _behaviorData.setReadyMaxDelay);
            }

            public void SetReady(bool value)
            {
                // Without a room player nothing is sent and both clocks are left unchanged.
                if (_mimicPlayer.RoomPlayer != null)
                {
                    GameManagers.Room.SetPlayerReady(_mimicPlayer.RoomPlayer, value);
                    _lastAfterReadyTime=Time.time;
                    _lastPatienceReadyTime = Time.time;
                }
            }
        }

        public override bool ForHostOnly()
        {
            return false;
        }

        public override bool IsUnique()
        {
            return false;
        }

        public override PlayerActionBase GetAction(MimicPlayerData mimicPlayerData)
        {
            SetReadyAction action = new SetReadyAction(this);
            action.Initialise(mimicPlayerData);
            return action;
        }
    }
}
