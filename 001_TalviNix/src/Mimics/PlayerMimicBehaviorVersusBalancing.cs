/*
 * Keeps the two teams of a lobby at equal size while the match state is SETUP, either by adding a
 * random hero bot or by removing every bot. GetAction builds one VersusBalancingAction, whose Run
 * is hooked to the mimic manager's per-update event. The first Run in SETUP rebalances at once.
 * After that, each Run resets its timers while the teams are even; once they have stayed uneven
 * long enough, it unreadies the mimic and then rebalances. Dispose drops the three event hooks
 * added by the constructor and Initialise.
 */
using UnityEngine;

namespace TalviNix.Mimics
{
  [CreateAssetMenu(fileName = "PlayerMimicBehaviorVersusBalancing", menuName = "TalviNix/Config/Game/Mimics/PlayerMimicBehaviorVersusBalancing")]
  public class PlayerMimicBehaviorVersusBalancing : PlayerMimicBehaviorBase
  {
    public float minAutoBalanceWait                   = 1f;
    public float maxAutoBalanaceWait                  = 2f;
    public int maxAutobalanceAttempts                 = 3;

    [Range(0f,1f)]
    public float addBotPreference                     = 0f;
    public float addBotMinDelay                       = 0.4f;
    public float addBotMaxDelay                       = 0.8f;

    /// <summary>The action might be too computer intensive to be used by many clients at once, so by now only one insance will serve all clients</summary>
    public override bool ForHostOnly() => true;

    /// <summary>Only one instance of this action</summary>
    public override bool IsUnique() => true;
    
    /// <summary>Creates the action and initialises it for the given mimic player</summary>
    public override PlayerActionBase GetAction(MimicPlayerData mimicPlayerData)
    {
      var action = new VersusBalancingAction(this);
      action.Initialise(mimicPlayerData);
      return action;
    }

    public class VersusBalancingAction : PlayerActionBase
    {
      private PlayerMimicBehaviorVersusBalancing _balancingParams;
      private MimicPlayerData _mimicPlayerData;
      private float _lastBalanceCheck;
      private float _balanceCheckDelay;
      private float _lastUnreadyTime;

      public VersusBalancingAction(PlayerMimicBehaviorVersusBalancing versusBalancing) : base(versusBalancing)
      {
        _balancingParams = versusBalancing;
        GameManagers.Match.OnStateChanged += Match_OnStateChanged;
      }

      /// <summary>
      /// Set in Initialise and cleared by the first Run that reaches SETUP, so only that run
      /// rebalances without waiting.
      /// </summary>
      private bool _firstCheck;
      public override void Initialise(MimicPlayerData mimicPlayerData)
      {
        _mimicPlayerData = mimicPlayerData;
        _RefreshTimings(true);
        _firstCheck = true;
        GameManagers.Mimics.OnMimicPlayerUpdate += Run;
        GameManagers.Mimics.OnDisposeMimics += Dispose;
      }

      /// <summary>Allows the executor to rally this action</summary>
      public void Run()
      {
        if (GameManagers.Match.GetState()        != MatchManager.State.SETUP)                   { return; }

        if (_firstCheck) {
          if (_MatchIsUnbalanced()) {
            _RebalanceTeams();
          }
          _firstCheck = false;
          return;
        }

        // Restarting the timers on every even frame means the delays below count from the last
        // frame on which the teams were even.
        if (!_MatchIsUnbalanced())
        {
          _RefreshTimings(false);
          return;
        }

        // With the default bot delays, _lastUnreadyTime is 0.4 to 0.8 seconds, so a ready mimic is
        // set unready once the teams have been uneven that long. The check repeats each frame but
        // only acts while IsReady.
        if ( (Time.time - _lastBalanceCheck > _lastUnreadyTime) &&
          _mimicPlayerData.RoomPlayer != null && _mimicPlayerData.RoomPlayer.IsReady )
          GameManagers.Room.SetPlayerReady(_mimicPlayerData.RoomPlayer, false);

        if (Time.time - _lastBalanceCheck > _balanceCheckDelay)
        {
          _RefreshTimings(false);
          _RebalanceTeams();
        }
      }

    

      private void Match_OnStateChanged(MatchManager.State state) { }

      public void Dispose()
      {
        GameManagers.Mimics.OnMimicPlayerUpdate -= Run;
        GameManagers.Mimics.OnDisposeMimics -= Dispose;
        GameManagers.Match.OnStateChanged -= Match_OnStateChanged;
      }

      private void _RebalanceTeams()
      {
        // Random.value never falls below 0, so with the default addBotPreference of 0 this branch
        // never runs and every call removes all bots.
        if (Random.value < _balancingParams.addBotPreference)
        {
          LobbyMenuManager.AddRandomHeroBot();
        }
        else
        {
          var bots = GameManagers.Room.FindPlayers(p   => p.IsBot());
          for (int i = bots.Count - 1; i >= 0; i--) { GameManagers.Room.PlayerLeave(bots[i]); }
        }
        // If the teams are still uneven, the next attempt waits the longer auto-balance delay, 1
        // to 2 seconds by default.
        if (_MatchIsUnbalanced()) { _RefreshTimings(true); }
      }

      /// <summary>
      /// Counts occupied slots on team ids 1 and 2 only; for example, 3 against 2 is uneven and 2
      /// against 2 is even.
      /// </summary>
      private bool _MatchIsUnbalanced() => 
        GameManagers.Room.GetSlotsCount(s                          => s.player != null && s.teamId == 1)   !=
        GameManagers.Room.GetSlotsCount(s                          => s.player != null && s.teamId == 2);

      private void _RefreshTimings(bool autoBalanceWait)
      {
        _lastBalanceCheck = Time.time;
        if (autoBalanceWait) {
          _balanceCheckDelay = UnityEngine.Random.Range(_balancingParams.minAutoBalanceWait, _balancingParams.maxAutoBalanaceWait);
        }
        else {
          _balanceCheckDelay = UnityEngine.Random.Range(_balancingParams.addBotMinDelay, _balancingParams.addBotMaxDelay);
        }
        _lastUnreadyTime = UnityEngine.Random.Range(_balancingParams.addBotMinDelay, _balancingParams.addBotMaxDelay);
      }
    }
  }
}
