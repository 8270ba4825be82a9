/*
 * Component that can be parented under a player, with Defaults then applied to its transform, or
 * unparented to the scene root; both steps are virtual.
 */
using UnityEngine;

namespace TalviNix
{
    public class PlayerAttachment : MonoBehaviour
    {
        void Awake()
        {

        }

        public virtual void Attach(PlayerEntity player)
        {
            transform.SetParent(player.transform);
            transform.Defaults();
        }
        
        public virtual void Detach()
        {
            transform.SetParent(null);
        }
    }
}
