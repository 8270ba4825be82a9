/*
 * Config asset for mighty blow. megaDamageStackCount is the stack at which the target is
 * incapacitated.
 */
using Bolt;
using UnityEngine;
using TalviNix;

namespace TalviNix
{
  [CreateAssetMenu(fileName = nameof(ModifierParams_MightyBlow), menuName = "TalviNix/Config/Boss/Modifiers/MightyBlow")]
  public class ModifierParams_MightyBlow : ModifierParameters
  {
    [Space]
    public int megaDamageStackCount = 2;
  }
}
