/*
 * Lets the local player place deployable items held in their inventory. Inventory callbacks mirror
 * deployable items into a capped _activeInventory list, and _selectionIdx points at the selected
 * entry. The swap input cycles the selection, and holding the deploy input keeps placement mode on
 * until release. Placement runs _DeployerAction, which shows a preview, repositions it through
 * _CheckPlacement each frame and counts down deployTime while the spot is valid. At zero it sends
 * a deploy effect command with the item id and position, charges currency and may consume the
 * item; Setup must run first, Terminate removes its input delegates, and widget state goes out as
 * DeploEve events.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using TalviNix.Inventory;

namespace TalviNix
{
    public class DeployerItem : AvatarItem
    {
        /// <summary>
        /// lastActivation starts at 0, so an entry's own cooldown is measured from the start of
        /// play time until its first deploy.
        /// </summary>
        public class ActiveDeployable
        {
            public ItemDeployableInfo info;
            public float lastActivation;
        }

        /// <summary>
        /// Values are the action ids passed to PlayAction and CanBeInterruptedBy; other ids go to
        /// the base item.
        /// </summary>
        public enum DeployerActions
        {
            deploySelectedItem = 0,
            cycleItems = 1,
            deployerModeOn = 2,
            deployerModeOff = 3
        }

        [Space]
        [Header("Input")]
        public string deployActionName = "Deploy";
        public string swapActionName = "Swap";

        public LayerMask floorMask;
        public Transform previewParent;
        public Color validColor = Color.green;
        public Color invalidColor = Color.red;
        public ItemDeployableInfo[] debugAddedItems;

        private DeployerItemParameters _config;
        private IItemContainer _playerInventory;
        private float _lastDeployementTime;
        private HeroController _controller;
        private bool _deployerOn;
        private float _deployTime;
        private GameObject _previewObject;
        private Coroutine _deployerRoutine;
        private Utils.IColorable _colorablePreview;

        /// <summary>
        /// Reused for every effect command: deploy writes ids[0] and data[0..2], and discard writes
        /// ids[0] and ids[1].
        /// </summary>
        private AvatarItem.EffectParamsEventData _effParaData = new AvatarItem.EffectParamsEventData(2, 3);
        /// <summary>
        /// Keyed by deployable item id from the config; items whose ids are missing here are
        /// ignored by the inventory callbacks.
        /// </summary>
        private Dictionary<int, DeployerItemParameters.PackedDeployableAssets> _deployableInfos = new Dictionary<int, DeployerItemParameters.PackedDeployableAssets>();
        /// <summary>
        /// Entries in slot order; widget events and _selectionIdx refer to its indices.
        /// </summary>
        private List<ActiveDeployable> _activeInventory = new List<ActiveDeployable>();
        /// <summary>
        /// -1 while the list is empty; _RefreshSelection keeps it in range otherwise.
        /// </summary>
        private int _selectionIdx = -1;
        /// <summary>
        /// Last selection seen by _RefreshSelection, used to detect a change.
        /// </summary>
        private int _previousSelectionIdx = -1;
        private Player _player;

        /// <summary>
        /// One data object reused by every widget event.
        /// </summary>
        Events.DeployableEventData _evData = new Events.DeployableEventData();
        public override void Setup(Avatar avatar)
        {
            base.Setup(avatar);
            // Fetches this item's parameters by name; every lookup of cost, cooldowns and assets
            // goes through this object.
            _config = MatchMode.Parameters.GetOtherItemParameters(parameters.name) as DeployerItemParameters;
            _playerInventory = avatar.AvatarState.Inventory;
            _playerInventory.AddItemCallbacks(_OnItemAdded, _OnItemRemoved);
            _evData.player = avatar.AvatarState.player.character.RoomPlayer;
            _controller = HeroController.Get(avatar.AvatarState.player.character);

            foreach (var item in _config.deployableAssets)
            {
                _deployableInfos.Add(item.deployableItem.id, item);
            }

            // Input comes from the Rewired player matching this avatar's local id, and both
            // delegates run in the Update loop.
            _player = ReInput.players.GetPlayer(_avatar.AvatarState.player.character.RoomPlayer.Description.localId);
            _player.AddInputEventDelegate(_OnSwap, UpdateLoopType.Update, swapActionName);
            _player.AddInputEventDelegate(_OnDeploy, UpdateLoopType.Update, deployActionName);
        }

        public override void Terminate()
        {
            base.Terminate();
            _player.RemoveInputEventDelegate(_OnSwap);
            _player.RemoveInputEventDelegate(_OnDeploy);
        }

        /// <summary>
        /// Only the press counts.
        /// </summary>
        private void _OnSwap(InputActionEventData obj)
        {
            if (obj.GetButtonDown())
            {
                PlayAction((int)DeployerActions.cycleItems);
            }
        }

        /// <summary>
        /// Press enters placement mode and release leaves it, so deploying needs the button held
        /// for the whole deployTime.
        /// </summary>
        private void _OnDeploy(InputActionEventData obj)
        {
            if (obj.GetButtonDown())
            {
                PlayAction((int)DeployerActions.deployerModeOn);
            }
            if (obj.GetButtonUp())
            {
                PlayAction((int)DeployerActions.deployerModeOff);
            }
        }

        /// <summary>
        /// Each action must pass CanBeInterruptedBy first; refused actions are dropped without
        /// notice.
        /// </summary>
        public override void PlayAction(int actionId)
        {
            if (!CanBeInterruptedBy(actionId))
            {
                return;
            }

            DeployerActions action = (DeployerActions)actionId;
            switch (action)
            {
                case DeployerActions.deploySelectedItem:
                    // The item id and the preview position are packed into the shared effect data
                    // and sent as an EffectCommandParams item event.
                    _effParaData.ids[0] = (ushort)_activeInventory[_selectionIdx].info.id;
                    var target = _GetDeployementTarget();
                    _effParaData.data[0] = target.x;
                    _effParaData.data[1] = target.y;
                    _effParaData.data[2] = target.z;
                    _effParaData.commandId = DeployerItemEffect.e_deployItem;
                    _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, this.id, _effParaData);

                    // Starts both cooldowns: the shared internal one and this entry's own.
                    _lastDeployementTime = Time.time;
                    _activeInventory[_selectionIdx].lastActivation = Time.time;

                    // IsActionPlaying reports deployerModeOn as playing while _deployerOn is set,
                    // so during placement this test is true and every deploy ends placement mode.
                    if (!CanBeInterruptedBy((int)DeployerActions.deployerModeOn))
                    {
                        PlayAction((int)DeployerActions.deployerModeOff);
                    }

                    // Currency is charged, and placement ended, before the item removal, which may
                    // fire _OnItemRemoved and shrink the active list (empty it after the last one).
                    _playerInventory.RemoveItems(_config.currencyItem, _deployableInfos[_activeInventory[_selectionIdx].info.id].cost);

                    // Consumable deployables spend one unit.
                    if (_deployableInfos[_activeInventory[_selectionIdx].info.id].consumeItem)
                    {
                        _playerInventory.RemoveItems(_activeInventory[_selectionIdx].info, 1);
                    }
                    // If the removal emptied the list and _selectionIdx became -1, the widget gets
                    // the cleared selection.
                    _SendWidgetUpdateSelectionEvent(_selectionIdx);
                    break;
                case DeployerActions.cycleItems:
                    // _RefreshSelection wraps the index: with 3 entries, 3 becomes (3 + 3) % 3 =
                    // 0.
                    _selectionIdx++;
                    _RefreshSelection();
                    _SendWidgetUpdateSelectionEvent(_selectionIdx);
                    break;
                case DeployerActions.deployerModeOn:
                    _deployerOn = true;
                    // The placement length comes from the selected item's config; the coroutine
                    // sets it again once its preview is ready.
                    _deployTime = _deployableInfos[_activeInventory[_selectionIdx].info.id].deployableItem.deployTime;
                    // The preview anchor is detached so it can be moved in world space
                    // independently of this item's transform.
                    previewParent.SetParent(null);
                    // Stopping any earlier routine keeps a single placement coroutine running.
                    if (_deployerRoutine != null)
                        StopCoroutine(_deployerRoutine);
                    _deployerRoutine = StartCoroutine(_DeployerAction());
                    break;
                case DeployerActions.deployerModeOff:
                    _deployerOn = false;
                    if (_deployerRoutine != null)
                        StopCoroutine(_deployerRoutine);
                    if (_previewObject != null)
                    {
                        Destroy(_previewObject);
                    }
                    // Re-attaching the anchor and sending a zero maximum closes the tooltip.
                    previewParent.SetParent(this.transform);
                    _SendWidgetTooltipEvent(0, 0);
                    break;
                default:
                    base.PlayAction(actionId);
                    break;
            }
        }

        public override bool IsActionPlaying(int actionId)
        {
            DeployerActions action = (DeployerActions)actionId;
            // Only placement mode is tracked here; other ids defer to the base item.
            if (action == DeployerActions.deployerModeOn)
            {
                return _deployerOn;
            }
            else
            {
                return base.IsActionPlaying(actionId);
            }
        }

        public override bool CanBeInterruptedBy(int actionId)
        {
            // Non-local avatars refuse every action here, so only the local player drives this
            // item.
            if (!_avatar.IsLocalPlayer)
            {
                return false;
            }
            // An empty active list blocks every action, base ones included.
            if (_activeInventory.Count < 1)
            {
                return false;
            }
            if (IsActionPlaying(actionId))
            {
                return false;
            }

            DeployerActions action = (DeployerActions)actionId;
            switch (action)
            {
                case DeployerActions.deployerModeOn:
                {
                    // Both the entry's own cooldown and the shared internal cooldown must have run
                    // out.
                    if(Mathf.Max(_GetActiveCooldown(_selectionIdx), _GetInternalCooldown()) > 0f)
                    {
                        return false;
                    }
                    // A positive cost needs the currency item present with at least that count;
                    // for example, cost 3 fails with 2 held.
                    var cost = _GetActivationCost(_selectionIdx);
                    if (cost > 0)
                    {
                        Item currency = _playerInventory.GetItem(_config.currencyItem);
                        if (currency == null || cost > currency.count)
                        {
                            return false;
                        }
                    }
                    return !_deployerOn;
                }
                case DeployerActions.deployerModeOff:
                    {
                        return _deployerOn;
                    }
                case DeployerActions.deploySelectedItem:
                    {
                        return true;
                    }
                default:
                    return base.CanBeInterruptedBy(actionId);
            }
        }

        private void _OnItemAdded(Item item, int quantity)
        {
            ItemDeployableInfo deployableInfo = item.info as ItemDeployableInfo;
            if (deployableInfo == null) return;

            // Another unit of a consumable deployable that has its slot only adds to that item's count;
            // a non-consumable takes a slot a unit, as _OnItemRemoved removes one a unit.
            if (!_deployableInfos.ContainsKey(deployableInfo.id) ||
                _deployableInfos[deployableInfo.id].consumeItem && _activeInventory.FindIndex(i => i.info == item.info) >= 0)
            {
                return;
            }
            // When the list is full, the selected entry is evicted to make room: its whole stack
            // if consumable, one unit otherwise, removed from the inventory and dropped through a
            // discard command.
            if (_activeInventory.Count >= _config.activeInventorySize)
            {
                Item removeItem = _playerInventory.GetItem(_activeInventory[_selectionIdx].info);
                var removeQuantity = _deployableInfos[_activeInventory[_selectionIdx].info.id].consumeItem ? removeItem.count : 1;
                _playerInventory.RemoveItems(removeItem.info, removeQuantity);
                _DropItem(removeItem.info, removeQuantity);
            }

            // Clears the widget selection before the new slot is reported.
            _SendWidgetUpdateSelectionEvent(-1);
            _activeInventory.Add(new ActiveDeployable()
            {
                info = item.info as ItemDeployableInfo
            });
            // During placement the selection stays on the item being placed; otherwise the new
            // entry becomes selected.
            if (!IsActionPlaying((int)DeployerActions.deployerModeOn))
            {
                _selectionIdx = _activeInventory.Count - 1;
                _RefreshSelection();
            }
            _SendWidgetModifiyItemEvent(_activeInventory.Count - 1, 1);
            _SendWidgetUpdateSelectionEvent(_selectionIdx);
        }
        private void _OnItemRemoved(Item item, int quantity)
        {
            ItemDeployableInfo deployableInfo = item.info as ItemDeployableInfo;
            if (deployableInfo == null) return;

            if (!_deployableInfos.ContainsKey(deployableInfo.id))
            {
                return;
            }
            int idx = _activeInventory.FindIndex(i => i.info == item.info);
            if (idx < 0)
            {
                return;
            }
            // Non-consumable entries leave on any removal and consumable ones only once the stack
            // is gone; otherwise the widget just refreshes the selection if it shows this item.
            if (item.count < 1 || !_deployableInfos[_activeInventory[idx].info.id].consumeItem)
            {
                // The selection follows the previously selected item by reference; if that item
                // was the removed one, FindIndex gives -1 and _RefreshSelection wraps it to the
                // last entry, so 2 remaining entries give index 1.
                ItemInfo lastSelItem = _activeInventory[_selectionIdx].info;
                // Sent before RemoveAt because the event reads the entry at idx.
                _SendWidgetModifiyItemEvent(idx, -1);
                _activeInventory.RemoveAt(idx);
                _selectionIdx = _activeInventory.FindIndex(i => i.info == lastSelItem);
                _RefreshSelection();
            }
            else
            {
                if (item.info == _activeInventory[_selectionIdx].info)
                {
                    _SendWidgetUpdateSelectionEvent(_selectionIdx);
                }
            }
        }

        private void _RefreshSelection()
        {
            if (_activeInventory.Count == 0)
            {
                _selectionIdx = -1;
            }
            else if(_selectionIdx < 0 || _selectionIdx >= _activeInventory.Count)
            {
                // Adding Count before the modulo also wraps -1 to the last index.
                _selectionIdx = (_activeInventory.Count + _selectionIdx) % _activeInventory.Count;
            }

            // A real change restarts the shared internal cooldown and ends placement mode, so
            // switching items delays the next deploy by internalCooldown.
            if (_previousSelectionIdx != _selectionIdx)
            {
                _lastDeployementTime = Time.time;
                _previousSelectionIdx = _selectionIdx;
                PlayAction((int)DeployerActions.deployerModeOff);
            }
        }

        private void _DropItem(ItemInfo itemInfo, int quantity)
        {
            _effParaData.commandId = DeployerItemEffect.e_discardItem;
            _effParaData.ids[0] = (ushort)itemInfo.id;
            // The quantity travels in the second id slot as a ushort.
            _effParaData.ids[1] = (ushort)quantity;
            _avatar.TriggerItemEvent((int)AvatarItem.ItemEvent.EffectCommandParams, this.id, _effParaData);
        }

        private void _SendWidgetUpdateSelectionEvent(int idx)
        {
            // idx only picks between the cleared form and the current one; the data itself comes
            // from _selectionIdx.
            if (idx < 0)
            {
                _evData.action = Events.DeployableEventData.Action.updateSelection;
                _evData.deployable = null;
                GameManagers.Events.Trigger("DeploEve", _evData);
            }
            else
            {
                _evData.action = Events.DeployableEventData.Action.updateSelection;
                _evData.deployable = _activeInventory[_selectionIdx];
                _evData.itemCooldown = Mathf.Max(_GetActiveCooldown(_selectionIdx), _GetInternalCooldown());
                var actiCooldown = _deployableInfos[_activeInventory[_selectionIdx].info.id].activationCooldown;
                // The maximum follows whichever cooldown dominates: internalCooldown 1 and 3
                // seconds left of a 5-second item cooldown give a maximum of 5.
                _evData.itemMaxCooldown = (_evData.itemCooldown > _config.internalCooldown) ? actiCooldown : _config.internalCooldown;
                GameManagers.Events.Trigger("DeploEve", _evData);
            }
        }

        private void _SendWidgetModifiyItemEvent(int idx, int quantity)
        {
            _evData.action =
                quantity > 0
                                ? Events.DeployableEventData.Action.addItem
                                : Events.DeployableEventData.Action.removeItem;
            _evData.deployable = _activeInventory[idx];
            _evData.itemCooldown = Mathf.Max(_GetActiveCooldown(idx), _GetInternalCooldown());
            var actiCooldown = _deployableInfos[_activeInventory[idx].info.id].activationCooldown;
            // The maximum is set to the remaining cooldown at the moment of the change.
            _evData.itemMaxCooldown = _evData.itemCooldown;
            _evData.currencyCost = _GetActivationCost(idx);
            GameManagers.Events.Trigger("DeploEve", _evData);
        }

        private void _SendWidgetTooltipEvent(float currentDeploy, float maxDeploy)
        {
            // A positive maximum opens the tooltip and zero closes it; _selectionIdx must be valid
            // because the entry is read by index.
            _evData.action = maxDeploy > 0 ? Events.DeployableEventData.Action.openTooltip : Events.DeployableEventData.Action.closeTooltip;
            _evData.deployable = _activeInventory[_selectionIdx];
            _evData.itemMaxCooldown = maxDeploy;
            _evData.itemCooldown = currentDeploy;
            _evData.currencyCost = _GetActivationCost(_selectionIdx);
            GameManagers.Events.Trigger("DeploEve", _evData);
        }

        private Vector3 _GetDeployementTarget()
        {
            // Usable as a target because _CheckPlacement moves previewParent on every frame of
            // placement mode.
            return previewParent.position;
        }
        private float _GetActiveCooldown(int idx)
        {
            var activationCooldown = _deployableInfos[_activeInventory[idx].info.id].activationCooldown;
            // Remaining cooldown, clamped to [0, activationCooldown]: cooldown 5 and last use at
            // 10 give 3 at time 12 and 0 from time 15 on.
            return Mathf.Min(activationCooldown, Mathf.Abs(Mathf.Min(0f, Time.time - _activeInventory[idx].lastActivation - activationCooldown)));
        }
        private int _GetActivationCost(int idx)
        {
            return _deployableInfos[_activeInventory[idx].info.id].cost;
        }
        private float _GetInternalCooldown()
        {
            // Same clamp, measured against the last deploy or selection change.
            return Mathf.Min(_config.internalCooldown, Mathf.Abs(Mathf.Min(0f, Time.time - _lastDeployementTime - _config.internalCooldown))); ;
        }
        private IEnumerator _DeployerAction()
        {
            if (_previewObject != null)
            {
                Destroy(_previewObject);
            }

            GameObject previewPrefab = null;
            // The preview prefab loads through a callback, and the routine waits frame by frame
            // until it arrives.
            _deployableInfos[_activeInventory[_selectionIdx].info.id].deployableItem.previewItem.Load(obj => previewPrefab = obj as GameObject, typeof(GameObject));
            yield return new WaitUntil(() => previewPrefab != null);

            float maxDeployTime = _deployableInfos[_activeInventory[_selectionIdx].info.id].deployableItem.deployTime;
            // -1 before the first check, 1 for valid and 0 for invalid; tooltip events go out only
            // when this changes or a deploy completes.
            int _validStatus = -1;
            _previewObject = Instantiate(previewPrefab, previewParent);
            _previewObject.transform.Defaults();
            _colorablePreview = _previewObject.GetComponent<Utils.IColorable>();
            _deployTime = maxDeployTime;
            _SendWidgetTooltipEvent(_deployTime, maxDeployTime);
            while (_deployerOn)
            {
                if (_CheckPlacement())
                {
                    if (_validStatus != 1)
                    {
                        _validStatus = 1;
                        _SendWidgetTooltipEvent(_deployTime, maxDeployTime);
                    }
                    // The countdown advances only during valid frames, so a 1.5-second deployTime
                    // needs about 90 consecutive valid frames at 60 fps.
                    _deployTime -= Time.deltaTime;

                    if (_deployTime <= 0)
                    {
                        _SendWidgetTooltipEvent(_deployTime, maxDeployTime);
                        _validStatus = -1;
                        // Deploying ends placement mode through PlayAction, which stops this
                        // routine.
                        PlayAction((int)DeployerActions.deploySelectedItem);
                        _deployTime = maxDeployTime;
                    }

                    if (_colorablePreview != null)
                    {
                        _colorablePreview.ColorableColor = validColor;
                    }
                }
                else
                {
                    // Any invalid frame restarts the countdown from full.
                    _deployTime = maxDeployTime;
                    if (_colorablePreview != null)
                    {
                        _colorablePreview.ColorableColor = invalidColor;
                    }
                    if (_validStatus != 0)
                    {
                        _validStatus = 0;
                        _SendWidgetTooltipEvent(0, maxDeployTime);
                    }
                }

                yield return null;
            }
        }

        private bool _CheckPlacement()
        {
            // Aims maxRange ahead along the controller's facing; NavMesh.Raycast reports a hit
            // when the walkable path is blocked first, and the target is pulled back to that
            // point.
            Vector3 placement = base.transform.position + _controller.Direction * _deployableInfos[_activeInventory[_selectionIdx].info.id].deployableItem.maxRange;
            UnityEngine.AI.NavMeshHit hit;
            if(UnityEngine.AI.NavMesh.Raycast(base.transform.position, placement, out hit, UnityEngine.AI.NavMesh.AllAreas))
            {
                placement = hit.position;
            }

            RaycastHit rayhit;
            // Snaps the point onto floorMask geometry found within 5 units above or below it.
            if (Physics.Linecast(placement + Vector3.up * 5f, placement - Vector3.up * 5f,
                out rayhit, floorMask))
            {
                placement = rayhit.point;
            }

            // The preview anchor follows the candidate spot even when the checks below reject it,
            // so the preview shows where the item would go.
            previewParent.SetPositionAndRotation(placement, Quaternion.LookRotation(_controller.Direction, Vector3.up));

            var config = _deployableInfos[_activeInventory[_selectionIdx].info.id].deployableItem;
            // The spot is rejected when it is nearer than the item's minRange by
            // VectorMath.V3DeltaMagnitude, or when its footprint sphere overlaps footprintMask
            // colliders.
            if (VectorMath.V3DeltaMagnitude(base.transform.position, placement) < config.minRange)
            {
                return false;
            }
            if (Physics.CheckSphere(placement, config.footprintRadius, config.footprintMask))
            {
                return false;
            }
            return true;
        }
    }
}
