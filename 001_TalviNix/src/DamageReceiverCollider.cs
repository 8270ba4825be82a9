/*
 * Marker placed on body colliders so that a hit collider leads back to its owning DamageReceiver.
 */
using UnityEngine;

namespace TalviNix
{
    public class DamageReceiverCollider : MonoBehaviour
    {
        public DamageReceiver receiver;
    }
}
