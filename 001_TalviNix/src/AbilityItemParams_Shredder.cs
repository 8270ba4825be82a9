using UnityEngine;

namespace TalviNix
{
  [CreateAssetMenu(fileName = "AbilityItemParams_Shredder", menuName = "TalviNix/Config/Hero/Gadgets/AbilityItemParams_Shredder")]
  public class AbilityItemParams_Shredder : Gadget_AbilityItemParams
  {
    /// <summary>
    /// Cooldown in seconds after a teleport dismantles the trap, replacing the regular cooldown.
    /// </summary>
    public float dismatleCooldownOverride = 30f;
  }
}
