using UnityEngine;

namespace TalviNix.Mimics
{
  [CreateAssetMenu(fileName = "PlayerMimicBehaviorEmote", menuName = "TalviNix/Config/Game/Mimics/PlayerMimicBehaviorEmote")]
  public class PlayerMimicBehaviorEmote : PlayerMimicBehaviorBase
  {
    public override bool ForHostOnly() => false;

    public override bool IsUnique() => false;

    public override PlayerActionBase GetAction(MimicPlayerData mimicPlayerData)
    {
      var action = new EmoteAction(this);
      action.Initialise(mimicPlayerData);
      return action;
    }

    /// <summary>The mimic sends no emote; the action only stands in the player's list</summary>
    public class EmoteAction : PlayerActionBase
    {
      public EmoteAction(PlayerMimicBehaviorEmote behavior) : base(behavior)
      {
      }

      public override void Initialise(MimicPlayerData mimicPlayerData)
      {
      }
    }
  }
}
