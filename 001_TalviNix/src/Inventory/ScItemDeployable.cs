/*
 * Assets for items that are deployed into the world. The base info previews an item by loading and
 * instantiating its preview asset, and deploys by spawning the prefab as an actor when the prefab
 * carries an Actor component. The projectile variant instead fires a pooled projectile from the
 * owner's avatar along a ballistic arc, with damage, owner and team taken from the asset and the
 * player.
 */
using System;
using UnityEngine;

namespace TalviNix.Inventory
{
    [CreateAssetMenu(fileName = "ItemDeployableInfo", menuName = "TalviNix/Inventory/ItemDeployableInfo")]
    public class ItemDeployableInfo : ItemInfo
    {
        [Header("Deployment Options")]
        public float minRange = 2.0f;

        public float maxRange = 3.0f;

        public float footprintRadius = 1.0f;

        public float deployTime = 2.0f;

        public LayerMask footprintMask;

        /// <summary>
        /// Loading is asynchronous: the callback receives a fresh instance once previewItem has
        /// loaded, and is skipped when it is null.
        /// </summary>
        public void CreatePreview(Action<GameObject> onPreviewCreated)
        {
            previewItem.Load((obj) => { GameObject go = GameObject.Instantiate(obj as GameObject); if (onPreviewCreated != null) onPreviewCreated(go); }, typeof(GameObject));    
        }

        public virtual GameObject DeployItem(EntityId ownerId, Vector3 targetPosition, Quaternion targetRotation, GameObject prefabObject)
        {
            // Prefabs without an Actor component are not spawned, and the method returns null.
            if (prefabObject.GetComponent<Actor>())
            {
                Entity.FindEntityObject<Entity>(ownerId);

                return GameManagers.Actors.Spawn(ownerId, prefabObject, targetPosition, targetRotation, null);
            }

            return null;
        }

        public override Item CreateItem()
        {
            return new ItemDeployable() { info = this };
        }
    }

    [CreateAssetMenu(fileName = "ItemDeployableInfoProjectile", menuName = "TalviNix/Inventory/ItemDeployableInfoProjectile")]
    public class ItemDeployableInfoProjectile : ItemDeployableInfo
    {
        [Header("Projectile")]
        public float maxExtraHeight = 1.0f;

        public float speed = 30.0f;

        public int damage = 300;

        public GameFxAssetReference primaryDeploy;

        public GameFxAssetReference hit;

		public DamageType damageType;
        
        /// <summary>
        /// Not serialized, so the pool built at run time is never stored in the asset; Unity's
        /// overloaded == also treats a destroyed pool as null, so a new one is built in that case.
        /// </summary>
        [NonSerialized]
        private ObjectPool _poolParent;

        public override GameObject DeployItem(EntityId ownerId, Vector3 targetPosition, Quaternion targetRotation, GameObject prefabObject)
        {
            // The pool is built on the first deploy from that call's prefab; prefabObject
            // arguments on later calls do not change it.
            if (_poolParent == null)
            {
                _poolParent = new GameObject(name + "_pool").AddComponent<ObjectPool>();
                _poolParent.poolObject = prefabObject;
            }
            
            PlayerEntity playerEntity = Entity.FindEntityObject<PlayerEntity>(ownerId);

            // Without a player entity for ownerId nothing is fired, and the method returns null in
            // both cases.
            if (playerEntity)
            {
                Projectile projectile = _poolParent.Get().GetComponent<Projectile>();
                
                projectile.transform.position = playerEntity.AvatarState.avatar.Geometry.ropeHandle.position;
                projectile.transform.rotation = Quaternion.LookRotation(targetPosition - projectile.transform.position, Vector3.up);
                
                // Pooled projectiles are reused, so owner, team, damage and damage type are set
                // again from the player and this asset on every deploy.
                projectile.DamageTrigger.Owner = playerEntity.AvatarState.Id;
                projectile.DamageTrigger.OwnerAvatarState = playerEntity.AvatarState;
                
                projectile.DamageTrigger.TeamId = playerEntity.AvatarState.player.character.RoomPlayer.TeamId;
                
				projectile.DamageTrigger.damage = damage;

				projectile.DamageTrigger.damageType = damageType;

                Vector3[] path = new Vector3[3];

                path[0] = projectile.transform.position;
                    
                Vector3 targetPos = targetPosition;

                // The arc helper receives the start, speed, target and a peak height of the
                // start's y plus maxExtraHeight, and fills path[1] and only the x component of
                // path[2].
                MotionMath.GetBallisticArc(path[0], speed, targetPos, projectile.transform.position.y + maxExtraHeight, out path[1], out path[2].x);
                
                // The two fx references are passed as their integer values.
                projectile.Play(playerEntity, path, null, (int)primaryDeploy, (int)hit, null);
            }
            
            return null;
        }
        
        public override Item CreateItem()
        {
            return new ItemDeployableProjectile() { info = this };
        }
		
    }
}
