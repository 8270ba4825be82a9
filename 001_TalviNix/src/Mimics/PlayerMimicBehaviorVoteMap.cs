/*
 * Makes a mimic player cast map votes during the VOTE state, either switching between random
 * options a few times or copying a human's vote once. When VOTE begins, Match_OnStateChanged draws
 * the start delay, the human-copy roll, the number of picks and the interchange delay; on any
 * other state it clears the cached options. Run, hooked to the mimic manager's per-update event,
 * fetches the options on its first VOTE frame and waits out the start delay. It then makes one
 * pick per interchange delay until the picks run out.
 */
using UnityEngine;

namespace TalviNix.Mimics
{
  [CreateAssetMenu(fileName = "PlayerMimicBehaviorVoteMap", menuName = "TalviNix/Config/Game/Mimics/PlayerMimicBehaviorVoteMap")]
  public class PlayerMimicBehaviorVoteMap : PlayerMimicBehaviorBase
  {
    [Header("Parameters")]
    public int minMapSelections                       = 1;
    public int maxMapSelections                       = 4;
    [Range(0f,1f)]
    public float pickAsHumanChance                    = 0.4f;
    public float minStartPickDelay                    = 1f;
    public float maxStartPickDelay                    = 2f;
    public float minInterchangeDelay                  = 0.5f;
    public float maxInterchangeDelay                  = 1f;

    /// <summary>All machines will run the same action, there is no way we can exclusively assign it to a single machine</summary>
    public override bool ForHostOnly() => false;

    /// <summary>Several instances of this action may exist</summary>
    public override bool IsUnique() => false;
    
    /// <summary>Creates the action and initialises it for the given mimic player</summary>
    public override PlayerActionBase GetAction(MimicPlayerData mimicPlayerData)
    {
      var action = new VoteMapAction(this);
      action.Initialise(mimicPlayerData);
      return action;
    }

	  public class VoteMapAction : PlayerActionBase
    {
      private MimicPlayerData _mimicPlayer;
      private PlayerMimicBehaviorVoteMap _behaviorData;
      private float _voteStartTime;
      private float _voteOptionSelectTime;
      private float _currentStartDelay;
      private float _currentInterchangeDelay;
      private bool  _pickAsHuman;
      /// <summary>
      /// Picks still to make. It becomes -1 once a human's vote has been copied, which stops Run
      /// until the next VOTE state draws a new count.
      /// </summary>
      private int _changesPending;
      private int[] _options;

	    public VoteMapAction(PlayerMimicBehaviorVoteMap behavior) : base(behavior) 
      {
        _behaviorData = behavior;
	    }

      public override void Initialise(MimicPlayerData mimicPlayerData)
      {
        GameManagers.Mimics.OnMimicPlayerUpdate += Run;
        GameManagers.Mimics.OnDisposeMimics += Dispose;
        GameManagers.Match.OnStateChanged += Match_OnStateChanged;
        RefreshTimings();

        _mimicPlayer = mimicPlayerData;
      }

      private void Match_OnStateChanged(MatchManager.State state)
      {
        if (state == MatchManager.State.VOTE)
        {
          _currentStartDelay = Random.Range(_behaviorData.minStartPickDelay, _behaviorData.maxStartPickDelay);
          _pickAsHuman = Random.value < _behaviorData.pickAsHumanChance;
          _changesPending = Random.Range(_behaviorData.minMapSelections, _behaviorData.maxMapSelections);
          RefreshTimings();
          _voteStartTime = Time.time;
        }
        else
        {
          _options = null;
        }
      }

      /// <summary>Allows the executor to rally this action - Pretty much every game loop/frame</summary>
      public void Run()
      {
        if (_changesPending < 0) { return; }
        if (GameManagers.Match.GetStateServer() != MatchManager.State.VOTE) { return; }
        if (_mimicPlayer.RoomPlayer == null) { return; }

        // The first VOTE frame only caches the mode's map options and restarts the start delay
        // from that moment.
        if (_options == null)
        {
          _options = (GameManagers.Match.Mode as IMatchWithMapVoting).MapOptions;
          _voteStartTime = Time.time;
          return;
        }

        if (Time.time - _voteStartTime < _currentStartDelay)           { return; }
        if (Time.time - _voteOptionSelectTime < _currentInterchangeDelay)       { return; }


        // A random voter spends one pick per interval until the count reaches 0. A human copier
        // makes a single copy whatever the count, as long as it is above 0.
        if (!_pickAsHuman && _changesPending > 0)
        {
          _changesPending--;
          PickRandomVoteOption();
        }
        else if (_changesPending > 0)
        {
          PickAsHumanVoteOption();
          _changesPending = -1;
        }
        // Stamped even when no pick was made, so the interval counts from the last frame that got
        // past both delays.
        _voteOptionSelectTime = Time.time;
      }

      public void RefreshTimings() { _currentInterchangeDelay = Random.Range(_behaviorData.minInterchangeDelay,_behaviorData.maxInterchangeDelay); }

   		public void PickRandomVoteOption()
      {
        if (_options == null || _options.Length == 0) { return; }

        // select a random option and set vote option
        int option = Random.Range(0, _options.Length);
        GameManagers.Room.SetPlayerVote(_mimicPlayer.RoomPlayer, option);
      }

   		public void PickAsHumanVoteOption()
      {
        // Copies the first human found with a vote other than -1. If there is none, nothing is
        // set, and Run still marks the copy as done.
        var humanPlayer = GameManagers.Room.FindPlayer(p   => p.IsHuman() && (p.Vote != -1));
        if (humanPlayer != null)
        {
          GameManagers.Room.SetPlayerVote(_mimicPlayer.RoomPlayer, humanPlayer.Vote);
        }

      }

      public void Dispose()
      {
        GameManagers.Mimics.OnMimicPlayerUpdate -= Run;
        GameManagers.Mimics.OnDisposeMimics -= Dispose;
        GameManagers.Match.OnStateChanged -= Match_OnStateChanged;
      }
	  }
  }
}
