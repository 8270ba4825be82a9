using UnityEngine;

namespace TalviNix.Mimics
{
  [CreateAssetMenu(fileName = "PlayerMimicBehaviorEmote", menuName = "TalviNix/Config/Game/Mimics/PlayerMimicBehaviorEmote")]
  public class PlayerMimicBehaviorEmote : PlayerMimicBehaviorBase
  {
  }
}
