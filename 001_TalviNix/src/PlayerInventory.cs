/*
 * Gives a player a pickup radius. Start adds a trigger sphere of radius range. SetPlayer stores
 * the avatar state, creates its inventory container and registers the pickup sounds. Objects
 * tagged ItemPickup that enter the trigger play the sound and hand their ItemPickup to that
 * inventory. SetPlayer must run before the first pickup, because the trigger handler reads the
 * stored state.
 */
using TalviNix.Inventory;
using UnityEngine;

namespace TalviNix
{
    public class PlayerInventory : MonoBehaviour
    {
        public string pickupEvent = "ItemPickup";
        public float range = 5.0f;
        public AudioClipList pickupSounds;

        private AvatarState _playerState;

        void Start()
        {
            SphereCollider triggerArea = gameObject.AddComponent<SphereCollider>();
            // The radius is in local units, so the object's transform scale changes the
            // world-space reach.
            triggerArea.radius = range;
            triggerArea.isTrigger = true;
        }

        public void SetPlayer(AvatarState playerState)
        {
            _playerState = playerState;
            playerState.Inventory = GameManagers.Inventory.CreateContainer(gameObject, false);
            playerState.avatar.Sounds.AddEventSounds(pickupEvent, pickupSounds);
        }

        void OnTriggerEnter(Collider other)
        {
            // A pickup needs both the tag and an ItemPickup component.
            if (other.CompareTag("ItemPickup"))
            {
                ItemPickup itemPickup = other.GetComponent<ItemPickup>();
                if (itemPickup)
                {
                    _playerState.avatar.Sounds.PlayEvent(pickupEvent);
                    itemPickup.Get(_playerState.Inventory);
                }
            }
        }
    }
}
