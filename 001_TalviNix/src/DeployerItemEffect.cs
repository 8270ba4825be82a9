/*
 * Item effect that deploys or discards deployable items. Setup maps each configured
 * ItemDeployableInfo to its prefab. A deploy command checks the payload, places the prefab facing
 * away from the owner, remembers the spawned object and raises a DeploEve event. A discard command
 * throws a loot site for the item to a random point around the owner. When an encounter event
 * names BossTeleportation, every remembered deployable is destroyed.
 */
using System.Collections.Generic;
using TalviNix.Assets;
using TalviNix.Inventory;
using UnityEngine;

namespace TalviNix
{
    public class DeployerItemEffect : AvatarItemEffect
    {
        public ItemCategoryInfo deployableCategory;

        private DeployerItemParameters _config;
        private Dictionary<ItemDeployableInfo, GameObject> _deployable;

        /// <summary>
        /// Command ids this effect answers; any other command reaches only the base handler.
        /// </summary>
        public const int e_deployItem = 91;
        public const int e_discardItem = 92;

        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            base.Setup(owner, itemId, paramsKey);
            _config = MatchMode.Parameters.GetOtherItemParameters(paramsKey) as DeployerItemParameters;
            _deployable = new Dictionary<ItemDeployableInfo, GameObject>();
            foreach (DeployerItemParameters.PackedDeployableAssets asset in _config.deployableAssets)
            {
                GameObject go = asset.actor.GetPrefab();
                // Entries whose prefab does not resolve are left out, so those items cannot be
                // deployed. Dictionary.Add throws on a repeated deployableItem, so each item must
                // appear once.
                if (go)
                {
                    _deployable.Add(asset.deployableItem, go);
                }
            }

            // The event payload is built once and reused; each deploy only changes its item info.
            _eventData.deployable = new DeployerItem.ActiveDeployable();
            _eventData.action = Events.DeployableEventData.Action.deployItem;
            _eventData.player = owner.player.character.RoomPlayer;

            GameManagers.Events.RegisterCallback("GEnc", _OnEncounterStart);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            GameManagers.Events?.UnregisterCallback("GEnc", _OnEncounterStart);
        }

        private void _OnEncounterStart(IEventData data)
        {
            StringEventData eData = data as StringEventData;
            if (eData != null && eData.value.Equals("BossTeleportation"))
            {
                if (_despawnableDeployable == null)
                    return;

                for (int i = 0; i < _despawnableDeployable.Count; i++)
                {
                    // Entries already destroyed elsewhere compare equal to null in Unity and are
                    // skipped.
                    if (_despawnableDeployable[i] != null)
                        GameManagers.Actors.Destroy(_despawnableDeployable[i]);
                }
                _despawnableDeployable.Clear();
            }
        }

        public override void EffectCommandHandler(AvatarItem.EffectCommandEventData data)
        {
            base.EffectCommandHandler(data);
            if (data.commandId == e_deployItem)
            {
                AvatarItem.EffectParamsEventData eData = data as AvatarItem.EffectParamsEventData;
                // The payload needs at least one id, the item, and three floats, x, y and z;
                // shorter payloads are ignored.
                if (eData == null || eData.ids == null || eData.ids.Length < 1 || eData.data == null || eData.data.Length < 3)
                    return;

                ItemDeployableInfo ownedInfo = GameManagers.Inventory.Database.GetItemInfo(eData.ids[0]) as ItemDeployableInfo;
                GameObject deployablePrefab;
                if (ownedInfo == null || !_deployable.TryGetValue(ownedInfo, out deployablePrefab))
                    return;

                Vector3 deploymentPos = new Vector3(eData.data[0], eData.data[1], eData.data[2]);
                // Non-finite coordinates are dropped before they reach a transform.
                if (float.IsNaN(deploymentPos.x) || float.IsNaN(deploymentPos.y) || float.IsNaN(deploymentPos.z)
                    || float.IsInfinity(deploymentPos.x) || float.IsInfinity(deploymentPos.y) || float.IsInfinity(deploymentPos.z))
                    return;

                // The rotation looks from the owner's position toward the target, so the
                // deployable faces away from the owner.
                GameObject dployable = ownedInfo.DeployItem(AvatarState.Id, deploymentPos, Quaternion.LookRotation(deploymentPos - transform.position, Vector3.up), deployablePrefab);
                if (dployable != null)
                {
                    if (_despawnableDeployable == null)
                        _despawnableDeployable = new List<GameObject>();
                    // Only non-null deploy results are tracked, but the event still fires once a
                    // mapped item passes the checks.
                    _despawnableDeployable.Add(dployable);
                }
                _eventData.deployable.info = ownedInfo;
                GameManagers.Events.Trigger("DeploEve", _eventData);
            }
            else if (data.commandId == e_discardItem)
            {
                AvatarItem.EffectParamsEventData eData = data as AvatarItem.EffectParamsEventData;
                // A discard needs two ids: the item, and a second value passed to the loot site's
                // Setup.
                if (eData == null || eData.ids == null || eData.ids.Length < 2)
                    return;

                ItemDeployableInfo deployableItemInfo = GameManagers.Inventory.Database.GetItemInfo(eData.ids[0]) as ItemDeployableInfo;
                if (deployableItemInfo == null || !_deployable.ContainsKey(deployableItemInfo))
                    return;

                // normalized gives a unit direction, and the Lerp picks a distance in the
                // configured range: min 10, max 20 and a random value of 0.25 put the site 12.5
                // units away on the ground plane.
                Vector2 randDisplacement = Random.insideUnitCircle.normalized * Mathf.Lerp(_config.minDiscardDistance, _config.maxDiscardDistance, Random.value);
                Vector3 targetPos = transform.position + new Vector3(randDisplacement.x, 0.0f, randDisplacement.y);

                // The target is fixed when the request is made, but the throw starts from wherever
                // this transform is when the asset finishes loading. The loaded prefab must carry
                // a DeployableLootSite.
                deployableItemInfo.pickupItem.Load((Object obj) =>
                {
                    DeployableLootSite lootSite = Instantiate(obj as GameObject).GetComponent<DeployableLootSite>();
                    lootSite.Setup(deployableItemInfo, eData.ids[1]);
                    lootSite.Throw(transform.position, targetPos);
                }, typeof(GameObject));
            }
        }

        private Events.DeployableEventData _eventData = new Events.DeployableEventData();
        private List<GameObject> _despawnableDeployable = new List<GameObject>();
    }
}
