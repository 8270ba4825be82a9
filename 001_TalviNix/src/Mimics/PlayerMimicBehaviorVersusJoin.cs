using UnityEngine;

namespace TalviNix.Mimics
{
  [CreateAssetMenu(fileName = "PlayerMimicBehaviorVersusJoin", menuName = "TalviNix/Config/Game/Mimics/PlayerMimicBehaviorVersusJoin")]
  public class PlayerMimicBehaviorVersusJoin : PlayerMimicBehaviorBase
  {
    /// <summary>All machines will run the same action, there is no way we can exclusively assign it to a single machine</summary>
    public override bool ForHostOnly() => false;

    /// <summary>Several instances of this action may exist</summary>
    public override bool IsUnique() => false;
    
    /// <summary>Creates the action and initialises it for the given mimic player</summary>
    public override PlayerActionBase GetAction(MimicPlayerData mimicPlayerData)
    {
      var action = new JoinVersusAction(this);
      action.Initialise(mimicPlayerData);
      return action;
    }

    public class JoinVersusAction : PlayerActionBase
    {
      private MimicPlayerData _mimicPlayer;
      private PlayerMimicBehaviorVersusJoin _behaviorData;

      public JoinVersusAction(PlayerMimicBehaviorVersusJoin behaviorJoinVersus) : base(behaviorJoinVersus) 
      {
        _behaviorData = behaviorJoinVersus;
      }

      public override void Initialise(MimicPlayerData mimicPlayerData)
      {
        GameManagers.Mimics.OnMimicPlayerUpdate += Run;
        GameManagers.Mimics.OnDisposeMimics += Dispose;
        GameManagers.Match.OnStateChanged += Match_OnStateChanged;
        GameManagers.Room.OnPlayerJoin += OnPlayerJoin;
        GameManagers.Room.OnPlayerLeave += OnPlayerLeave;
        _mimicPlayer = mimicPlayerData;
      }

      private void Match_OnStateChanged(MatchManager.State state) { }

      public void Dispose()
      {
        GameManagers.Mimics.OnMimicPlayerUpdate -= Run;
        GameManagers.Mimics.OnDisposeMimics -= Dispose;
        GameManagers.Match.OnStateChanged -= Match_OnStateChanged;
        GameManagers.Room.OnPlayerJoin -= OnPlayerJoin;
        GameManagers.Room.OnPlayerLeave -= OnPlayerLeave;
      }

      private void OnPlayerJoin(PlayerDescription desc, IGameRoomPlayer player)
      {
        // Binds the room player only when the joining description matches this mimic's own
        // description.
        if (desc == _mimicPlayer.Description) { _mimicPlayer.RoomPlayer = player; }
      }

      private void OnPlayerLeave(IGameRoomPlayer player)
      {
        // Clearing the binding on leave lets the next Run join again.
        if (_mimicPlayer.RoomPlayer == player) { _mimicPlayer.RoomPlayer = null; }
      }

      /// <summary>Allows the executor to rally this action</summary>
      public void Run()
      {
        // Joining uses the server's match state, so every machine decides from the same state.
        if (GameManagers.Match.GetStateServer() != MatchManager.State.SETUP) { return; }

        JoinRoom();
      }

      /// <summary>Will check if the player has already joined and otherwise joins as a hero when a free or bot-held hero slot is available</summary>
      public void JoinRoom()
      {
        // Once a room player is bound, by OnPlayerJoin, the mimic never tries to join again.
        if (_mimicPlayer.RoomPlayer != null) { return; }

        // A slot counts as free when it is open to non-bots and either empty or held by a hero
        // bot, so a mimic may take a bot's hero place.
        bool isJoin = GameManagers.Room.GetSlotsCount(s => 
          !s.blockedSlot && !s.onlyForBots && (s.player == null || (s.player.IsBot() && s.Faction == PlayerFaction.HERO))) > 0;

        CharacterDescription characterDescription = null;
        if (isJoin)
        {
          // The second argument, 3, is passed as given to CreateDescription for the hero
          // description.
          characterDescription = GameManagers.Characters.CreateDescription(PlayerFaction.HERO, 3);
          GameManagers.Room.PlayerJoin(_mimicPlayer.Description, PlayerFaction.HERO, _mimicPlayer.Couch.GroupId, characterDescription, _mimicPlayer.Customization.GetCustomizationConfig(PlayerFaction.HERO, characterDescription.avatarId));
        }
      }
    }
  }
}
