/*
 * Designer-edited settings asset for the shredder trap ability, covering deployment, the trap
 * itself and power loss.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
  [CreateAssetMenu(fileName = "AbilityItemParams_Shredder", menuName = "TalviNix/Config/Hero/Gadgets/AbilityItemParams_Shredder")]
  public class AbilityItemParams_Shredder : Gadget_AbilityItemParams
  {
    public AnimationCurve damageRateCurve = null;

    [EnumFlags]
    public TargetAffiliation enemyAffiliation;

    public float powerLossRange = 50f;
    public float powerLossSelfDestructTime = 3f;

    [Header("Deployement")]
    [Space]
    public float travelSpeed = .7f;
    public float maxTravelTime = 0.7f;
    public float travelSensorRange = 10f;
    public int travelHitDamage = 50;
    public int travelHitRange = 15;
    public float travelMinDistance = 5f;
    /// <summary>
    /// AbilityItemEffect_Shredder.DismantleShredder sets the cooldown to this value, instead of the
    /// full cooldown, when a teleport encounter removes the trap.
    /// </summary>
    public float dismatleCooldownOverride = 5f;

    [Header("Shredder")]
    public int turretHitPoints = 500;
    public int damageTick = 100;
    public float attackDuration = 1.5f;
    public float attackTriggerRange = 10f;
    public float attackCooldown = 1f;
  }
}
