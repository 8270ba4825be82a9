/*
 * Makes a mimic player fire a random emote every few seconds while the server match state is
 * SETUP. GetAction builds an EmoteAction, which hooks Run onto the mimic manager's per-update
 * event. Each Run checks the state and data, waits out a random delay and rolls emoteChance. It
 * then restarts the timer whether or not an emote fired.
 */
using TalviNix.UI;
using UnityEngine;

namespace TalviNix.Mimics
{
  [CreateAssetMenu(fileName = "PlayerMimicBehaviorEmote", menuName = "TalviNix/Config/Game/Mimics/PlayerMimicBehaviorEmote")]
  public class PlayerMimicBehaviorEmote : PlayerMimicBehaviorBase
  {
    [Header("Parameters")]
    public EmotesContextConfig emotes;
    public float minEmoteDelay                        = 4f;
    public float maxEmoteDelay                        = 10f;
    [Range(0f,1f)]
    public float emoteChance                          = 0.5f;

    public override bool ForHostOnly() => false;

    public override bool IsUnique() => false;

    public override PlayerActionBase GetAction(MimicPlayerData mimicPlayerData)
    {
      var action = new EmoteAction(this);
      action.Initialise(mimicPlayerData);
      return action;
    }

    /// <summary>In the lobby, the mimic plays one of the emotes a player can pick, now and then</summary>
    public class EmoteAction : PlayerActionBase
    {
      private MimicPlayerData _mimicPlayer;
      private PlayerMimicBehaviorEmote _behaviorData;
      private float _lastEmoteTime;
      private float _currentDelay;

      public EmoteAction(PlayerMimicBehaviorEmote behavior) : base(behavior)
      {
        _behaviorData = behavior;
      }

      public override void Initialise(MimicPlayerData mimicPlayerData)
      {
        GameManagers.Mimics.OnMimicPlayerUpdate += Run;
        GameManagers.Mimics.OnDisposeMimics += Dispose;
        RefreshTimings();
        _mimicPlayer = mimicPlayerData;
      }

      public void Run()
      {
        if (GameManagers.Match.GetStateServer() != MatchManager.State.SETUP) { return; }
        // Needs a room player to emote as and a non-empty emote list. Indices come from the
        // integer Random.Range(0, Length), so with 5 emotes the pick is 0 to 4.
        if (_mimicPlayer.RoomPlayer == null || _behaviorData.emotes == null || _behaviorData.emotes.emotes.Length == 0) { return; }
        if (Time.time - _lastEmoteTime < _currentDelay) { return; }

        if (Random.value < _behaviorData.emoteChance)
        {
          GameManagers.Room.TriggerPlayerEmote(_mimicPlayer.RoomPlayer, Random.Range(0, _behaviorData.emotes.emotes.Length));
        }
        RefreshTimings();
      }

      public void RefreshTimings()
      {
        // Both bounds of the float Random.Range are inclusive, so the defaults give a wait of 4 to
        // 10 seconds counted from now.
        _lastEmoteTime = Time.time;
        _currentDelay = Random.Range(_behaviorData.minEmoteDelay, _behaviorData.maxEmoteDelay);
      }

      public void Dispose() { }
    }
  }
}
