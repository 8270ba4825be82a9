/*
 * PlayerEntityState implements this contract. Each trigger method raises the On event of the same
 * stem for its subscribers, so EvadeTrigger raises OnEvadeTrigger, and each property is a value
 * read and written directly. Code that drives a player can depend on this interface rather than on
 * the concrete state.
 */
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Replicated state of a player entity: its movement, attack triggers and the boss target and
    /// geometry.
    /// </summary>
    public interface IPlayerEntityState : Bolt.IState
    {
        Bolt.NetworkTransform Transform { get; }

        Vector2 Movement { get; set; }
        int ComboPhase { get; set; }
        Vector3 Evade { get; set; }
        Vector3 Target { get; set; }
        Quaternion GeometryRotation { get; set; }
        Vector3 GeometryPosition { get; set; }

        event System.Action OnPrimaryAttack;
        event System.Action OnSecondaryAttack;
        event System.Action OnSpecialAttack;
        event System.Action OnEvadeTrigger;
        event System.Action OnSpecialPrimaryTrigger;
        event System.Action OnSpecialSecondaryTrigger;

        void PrimaryAttack();
        void SecondaryAttack();
        void SpecialAttack();
        void EvadeTrigger();
        void SpecialPrimaryTrigger();
        void SpecialSecondaryTrigger();
    }
}
