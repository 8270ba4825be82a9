/*
 * Shows a prompt tip once the single-player protagonist holds at least minimumQuantity of a
 * configured item or category. The routine finds the protagonist's hero and registers add and
 * remove callbacks on its inventory. It waits for the running count to reach the minimum, shows
 * the tip, then waits clearAndAbortAfterSeconds. Interacting with the prompt aborts and clears the
 * hint. Abort and destroy both remove the inventory callbacks and reset the count.
 */
namespace TalviNix
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Inventory;

    public class PlayerAutoTipsSurvivalItemDrop : PlayerAutoTipsBase
    {
        public ItemInfo itemInfo;
        public ItemCategoryInfo categoryInfo;
        public int minimumQuantity = 1;
        public float clearAndAbortAfterSeconds = 5f;

        private ISinglePlayerMode _singlePlayerMode;
        private IItemContainer _playerContainer;
        private int _itemCount;

        /// <summary>
        /// Records whether the tip image was unset at start, so that abort can reset an item icon
        /// filled in later.
        /// </summary>
        private bool _noItemInitially;

        protected override void Start()
        {
            base.Start();

            parameters.promptFunctionality = true;

            _noItemInitially = parameters.image == null;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_playerContainer != null)
            {
                _playerContainer.RemoveItemCallbacks(_OnItemAdded, _OnItemRemoved);
            }

            _itemCount = 0;
        }

        protected override void _Abort()
        {
            base._Abort();

            if (_playerContainer != null)
            {
                _playerContainer.RemoveItemCallbacks(_OnItemAdded, _OnItemRemoved);
            }

            _itemCount = 0;

            if (_noItemInitially)
            {
                parameters.image = null;
            }
        }

        public override IEnumerator _TipWaitingRoutine()
        {
            _singlePlayerMode = GameManagers.Match.Mode as ISinglePlayerMode;

            // Outside a single-player mode, or when no hero matches the protagonist, the routine
            // ends without showing anything.
            if (_singlePlayerMode == null)
                yield break;

            var player = PlayerEntity.allHeroPlayers.Find(p => p.character.RoomPlayer == _singlePlayerMode.GetProtagonist());

            if (player == null)
                yield break;

            _playerContainer = player.AvatarState.Inventory;

            _playerContainer.AddItemCallbacks(_OnItemAdded, _OnItemRemoved);

            yield return new WaitUntil(() => minimumQuantity <= _itemCount);

            _Trigger();

            yield return new WaitForSeconds(clearAndAbortAfterSeconds);
        }

        protected override void _OnInteract()
        {
            base._OnInteract();

            _Abort();
            _Clear();
        }

        private void _OnItemAdded(Item item, int count)
        {
            // Each filter applies only when it is set: with both null every item counts, and with
            // both set an item must match both ids.
            if (itemInfo != null)
            {
                if (item.info.id != itemInfo.id)
                    return;
            }

            if (categoryInfo != null)
            {
                if (item.info.category.id != categoryInfo.id)
                    return;
            }

            // The count is the net of added minus removed quantities; adding 3 and then removing 1
            // leaves 2, which meets a minimum of 2.
            _itemCount += count;

            // The first matching item supplies the tip's icon if none is set.
            if (parameters.image == null)
            {
                parameters.image = item.info.icon;
            }
        }

        private void _OnItemRemoved(Item item, int count)
        {
            if (itemInfo != null)
            {
                if (item.info.id != itemInfo.id)
                    return;
            }

            if (categoryInfo != null)
            {
                if (item.info.category.id != categoryInfo.id)
                    return;
            }

            _itemCount -= count;

            if (parameters.image == null)
            {
                parameters.image = item.info.icon;
            }
        }
    }
}
