/*
 * Extends the inventory widget to show a player's deployable items. While an avatar is registered
 * it listens for "DeploEve" events. addItem and removeItem create or destroy entries, and
 * updateSelection moves the selected entry under activeParent and pushes its cooldown and
 * currency. openTooltip and closeTooltip show or hide deploy-time tooltips for each player.
 * Currency is tallied from inventory changes to currencyItem and sent to every entry. Update ticks
 * every entry's cooldown each frame.
 */
using System.Collections.Generic;
using UnityEngine;

using TalviNix.UI;
using TalviNix.Utils;
using TalviNix.Inventory;

namespace TalviNix
{

    public class WidgetDeployableInventory : WidgetInventoryItem
    {
        [Header("Deployable inventory")]
        public ItemInfo currencyItem;

        public WidgetDeployableItem itemPrefab;
        public RectTransform inactiveParent;
        public RectTransform activeParent;

        [Header("Deployable Tooltip")]
        public UIDeployableTooltip tooltip;

        /// <summary>
        /// Holds every created entry in the order it was added; selection and removal find entries
        /// by their ActiveDeployable reference.
        /// </summary>
        private List<WidgetDeployableItem> _deployableItems = new List<WidgetDeployableItem>();
        private WidgetDeployableItem _activeDeployable;
        private int _activeIdx;

        /// <summary>
        /// Tooltips are created lazily, one per room player, and are hidden rather than destroyed
        /// on close so they can be reused.
        /// </summary>
        private Dictionary<IGameRoomPlayer, UIDeployableTooltip> _tooltips = new Dictionary<IGameRoomPlayer, UIDeployableTooltip>();

        /// <summary>
        /// Running total of currencyItem quantity; it starts at zero and only _OnItemModified
        /// changes it.
        /// </summary>
        private int _availableCurency;

        private IGameRoomPlayer _player;

        private bool _glyphsVisible = true;

        public override void Initialize()
        {
            base.Initialize();
            // Both objects are templates, so they are hidden while their clones are shown as
            // needed.
            tooltip.gameObject.SetActive(false);
            itemPrefab.gameObject.SetActive(false);
        }

        public override void RegisterAvatarState(AvatarState state)
        {
            base.RegisterAvatarState(state);

            _player = state.player.character.RoomPlayer;
            GameManagers.Events.RegisterCallback("DeploEve", _OnDeployableEvent);
            // Glyphs start hidden; the addItem and removeItem cases show them again once entries
            // exist.
            _SetGlyphsVisible(false);
        }

        public override void UnregisterAvatarState(AvatarState state)
        {
            base.UnregisterAvatarState(state);
            _player = null;
            // The Unity object check is false when the event manager is null or destroyed, and
            // then the unregister call is skipped.
            if (GameManagers.Events)
            {
                GameManagers.Events.UnregisterCallback("DeploEve", _OnDeployableEvent);
            }
        }

        private void _OnDeployableEvent(IEventData data)
        {
            // Data of any other type casts to null, and reading its action then throws.
            var deployableEvent = data as Events.DeployableEventData;
            switch (deployableEvent.action)
            {
                case Events.DeployableEventData.Action.updateSelection:
                    // The entry is reselected only when the selection actually changed, so its
                    // active and inactive tweens are not replayed on every update.
                    if (_activeDeployable == null || _activeDeployable.ItemInfo != deployableEvent.deployable)
                    {
                        _SelectDeployable(deployableEvent.deployable);
                    }
                    if (_activeDeployable)
                    {
                        _activeDeployable.MaxCd = deployableEvent.itemMaxCooldown;
                        _activeDeployable.DisplayedCd = deployableEvent.itemCooldown;
                        _activeDeployable.UpdateCurencyCount(_availableCurency);
                    }
                    break;
                case Events.DeployableEventData.Action.addItem:
                    // Clearing the selection first sends the current entry back under
                    // inactiveParent before the new one is created.
                    _SelectDeployable(null);
                    var newDeployable = _AddItem(deployableEvent.deployable);
                    newDeployable.CurencyCost = deployableEvent.currencyCost;
                    newDeployable.MaxCd = deployableEvent.itemMaxCooldown;
                    newDeployable.DisplayedCd = deployableEvent.itemCooldown;
                    // Glyph 0 shows once there is at least one item and glyph 1 once there are
                    // two; with a single item, glyph 1 stays hidden.
                    _SetGlyphVisible(0, _deployableItems.Count > 0);
                    _SetGlyphVisible(1, _deployableItems.Count > 1);
                    // This selects the new entry and posts a "+1" feed line.
                    _PlayPickupAnimation(deployableEvent.deployable, 1);
                    break;
                case Events.DeployableEventData.Action.removeItem:
                    // This runs before the drop so the selection is cleared; without it,
                    // _activeDeployable could still point at the entry destroyed next.
                    _PlayPickupAnimation(deployableEvent.deployable, -1);
                    _DropItem(deployableEvent.deployable);
                    _SetGlyphVisible(0, _deployableItems.Count > 0);
                    _SetGlyphVisible(1, _deployableItems.Count > 1);
                    break;
                case Events.DeployableEventData.Action.openTooltip:
                    // Tooltips open only for items that have a positive max cooldown.
                    if (deployableEvent.itemMaxCooldown > 0)
                    {
                        if (!_tooltips.TryGetValue(deployableEvent.player, out UIDeployableTooltip tooltipInstance))
                        {
                            // The tooltip is built on the DeployerItem preview of the hero who
                            // sent the event. If the hero, its avatar state or the DeployerItem is
                            // missing, nothing is shown or cached, so a later event tries again.
                            var player = PlayerEntity.allHeroPlayers.Find(hero => hero.character.RoomPlayer == deployableEvent.player) as HeroPlayer;
                            if(player == null || player.avatarState == null)
                            {
                                return;
                            }
                            var deployableItem = player.avatarState.avatar.GetComponentInChildren<DeployerItem>();
                            if (deployableItem != null)
                            {
                                tooltipInstance = Instantiate(tooltip, movableRectParent);
                                tooltipInstance.Setup(deployableItem.previewParent, string.Empty);
                                _tooltips.Add(deployableEvent.player, tooltipInstance);
                            }
                            else
                            {
                                return;
                            }
                        }
                        tooltipInstance.gameObject.SetActive(true);
                        tooltipInstance.SetItemDeployTime(deployableEvent.itemMaxCooldown, deployableEvent.itemCooldown);
                    }
                    break;
                case Events.DeployableEventData.Action.closeTooltip:
                    // Closing the tooltip for a player who has none does nothing.
                    if(_tooltips.ContainsKey(deployableEvent.player))
                        _tooltips[deployableEvent.player].gameObject.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Replaces the base handler entirely: only changes to currencyItem are handled, so the
        /// base count, pickup and feed for itemInfo never run. Removals arrive as negative numbers,
        /// so +5 and then -3 leaves 2.
        /// </summary>
        protected override void _OnItemModified(Item item, int quantity)
        {
            if(item.info == currencyItem)
            {
                _availableCurency += quantity;
                for (int i = 0; i < _deployableItems.Count; i++)
                {
                    _deployableItems[i].UpdateCurencyCount(_availableCurency);
                }
            }
        }

        private void _PlayPickupAnimation(DeployerItem.ActiveDeployable info, int quantity)
        {
            // Overwrites the inherited itemInfo so that _PickupRoutine flies this deployable's
            // icon.
            itemInfo = info.info;

            System.Action feedAction = () =>
            {
                var killFeedEntry = Instantiate(feedEntryPrefab, pickFeedParent);
                killFeedEntry.gameObject.SetActive(true);
                killFeedEntry.Setup(string.Empty, Color.clear, info.info.icon, Color.white, string.Format("{0}{1}", quantity > 0 ? "+" : "-", Mathf.Abs(quantity)), quantity > 0 ? Color.green : Color.red);
            };

            if (quantity > 0)
            {
                // The flight runs as a job with an empty end action, while selection and feed
                // happen at once. Its _UpdateCounter call does nothing in this class.
                Job.Create(_PickupRoutine(() =>
                {
                }));
                _SelectDeployable(info);
                feedAction();
            }
            else
            {

                _SelectDeployable(null);
                feedAction();

            }
        }

        private void _SelectDeployable(DeployerItem.ActiveDeployable info)
        {
            // ItemInfo can never be null on an entry, because its setter reads value.info, so
            // passing null here only deselects.
            var found = _deployableItems.Find(i => i.ItemInfo == info);
            if (_activeDeployable != null)
            {
                _activeDeployable.transform.SetParent(inactiveParent, false);
                // The previous entry moves under inactiveParent and switches to its inactive look
                // before the new one is raised.
                _activeDeployable.SetActive(false);
            }

            if (found)
            {
                // Entries are created hidden and first become visible when they are selected.
                found.gameObject.SetActive(true);
                _activeDeployable = found;
                _activeDeployable.transform.SetParent(activeParent, false);
                _activeDeployable.SetActive(true);
            }
            else
            {
                _activeDeployable = null;
            }
        }

        private WidgetDeployableItem _AddItem(DeployerItem.ActiveDeployable info)
        {
            // The clone stays hidden until _SelectDeployable shows it and reparents it.
            var item = Instantiate(itemPrefab, activeParent);
            item.gameObject.SetActive(false);
            item.ItemInfo = info;
            _deployableItems.Add(item);
            return item;
        }

        private void _DropItem(DeployerItem.ActiveDeployable info)
        {
            // Entries are matched by the same ActiveDeployable reference that was given at
            // addItem.
            var found = _deployableItems.Find(i => i.ItemInfo == info);
            _deployableItems.Remove(found);
            Destroy(found.gameObject);
        }

        /// <summary>
        /// Left empty so the inherited routine does not touch the base count text; counts are shown
        /// on each entry instead.
        /// </summary>
        protected override void _UpdateCounter()
        {

        }

        /// <summary>
        /// Cooldowns count down locally every frame between updateSelection events, and those
        /// events resync the active entry.
        /// </summary>
        void Update()
        {
            for (int i = 0; i < _deployableItems.Count; i++)
            {
                _deployableItems[i].UpdateDeltaTime(Time.deltaTime);
            }
        }
    }
}
