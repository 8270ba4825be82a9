/*
 * Shows the count of one itemInfo in the registered avatar's inventory. On registration a job
 * waits until the avatar's inventory exists, then hooks its add and remove callbacks; both go
 * through _OnItemModified, with removals negated. Depending on playPickup and playFeed, a change
 * can fly the item icon from the avatar's screen position to the widget before the count updates,
 * and can post a +n or -n feed entry. Only the first registered avatar is tracked, until it is
 * unregistered.
 */
using TalviNix.UI;
using TalviNix.Utils;
using TalviNix.Inventory;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{

    public class WidgetInventoryItem : HUDWidget
    {
        public Image icon;
        public TMP_Text count;
        public ItemInfo itemInfo;

        [Header("Item Pickup")]
        public bool playPickup;
        public float pickupWaitStart;
        public float pickupWaitEnd;
        public Image movableRectPrefab;
        public RectTransform movableRectParent;
        public AnimationCurve pickupLerpCurve;
        public AnimationCurve pickupHeightCurve;
        public AnimationCurve pickupScaleCurve;
        public TweenAnimator tweeenAnim;

        [Header("Item Feed")]
        public bool playFeed;
        public RectTransform pickFeedParent;
        public UI.KillFeedEntry feedEntryPrefab;

        private RectTransform _myRectTransform;
        private Camera _cam;
        private AvatarState _state;

        /// <summary>
        /// Built only from the quantities passed to the callbacks, starting at zero.
        /// </summary>
        protected int _displayedQuantity;

        public override void Initialize()
        {
            base.Initialize();
            if (count)
            {
                count.text = 0.ToString();
            }

            _myRectTransform = transform as RectTransform;

            if (movableRectPrefab)
            {
                movableRectPrefab.gameObject.SetActive(false);
            }

            if (feedEntryPrefab)
            {
                feedEntryPrefab.gameObject.SetActive(false);
            }
        }

        public override void RegisterAvatarState(AvatarState state)
        {
            base.RegisterAvatarState(state);
            if(_state != null)
            {
                return;
            }

            _state = state;

            // The UI camera later turns the avatar's world position into the starting point of the
            // pickup flight.
            _cam = VideoManager.Instance.UICamera.Camera;
            Job.Create(_WaitForInventory());
        }

        private IEnumerator _WaitForInventory()
        {
            var state = _state;
            // The state is captured so the wait also ends if the avatar is unregistered or
            // replaced; the check below then avoids hooking a stale inventory.
            yield return new WaitWhile(() => _state == state && state.Inventory == null);
            if (_state == state)
            {
                state.Inventory.AddItemCallbacks(_OnItemAdded, _OnItemRemoved);
            }
        }

        public override void UnregisterAvatarState(AvatarState state)
        {
            base.UnregisterAvatarState(state);
            if(state == _state)
            {
                // Unregistering before the inventory exists skips removal, and the waiting job then
                // attaches no callbacks.
                if (_state.Inventory != null)
                {
                    _state.Inventory.RemoveItemCallbacks(_OnItemAdded, _OnItemRemoved);
                }
                _state = null;
            }
        }

        private void _OnItemAdded(Item item, int quantity)
        {
            _OnItemModified(item, quantity);
        }

        private void _OnItemRemoved(Item item, int quantity)
        {
            // Removals become negative, so removing 3 passes -3 and the feed shows "-3".
            _OnItemModified(item, -quantity);
        }

        protected virtual void _OnItemModified(Item item, int quantity)
        {
            if(item.info == itemInfo)
            {
                _displayedQuantity += quantity;

                Action feedAction = () =>
                {
                    var killFeedEntry = Instantiate(feedEntryPrefab, pickFeedParent);
                    killFeedEntry.gameObject.SetActive(true);
                    killFeedEntry.Setup(string.Empty, Color.clear, item.info.icon, Color.white, string.Format("{0}{1}", quantity > 0 ? "+" : "-", Mathf.Abs(quantity)), quantity > 0 ? Color.green : Color.red);
                };

                // With pickup on, a gain updates the count and the feed when the flight lands,
                // while a loss posts the feed and updates at once. With pickup off, both happen
                // immediately.
                if (playPickup)
                {
                    if(quantity > 0)
                    {
                        Job.Create(_PickupRoutine(() =>
                        {
                            if (playFeed)
                            {
                                feedAction();
                            }
                        }));
                    }
                    else
                    {
                        if (playFeed)
                        {
                            feedAction();
                        }
                        _UpdateCounter();
                    }
                }
                else
                {
                    _UpdateCounter();
                    if (playFeed)
                    {
                        feedAction();
                    }
                }
            }
        }

        protected IEnumerator _PickupRoutine(Action OnEnd)
        {
            float animTime = 0;
            // The flight lasts until the last key of pickupLerpCurve, and all three curves are
            // sampled on the same clock.
            var animMaxTime = pickupLerpCurve.keys[pickupLerpCurve.length - 1].time;

            yield return null;

            var spawnedMovableRect = Instantiate(movableRectPrefab, movableRectParent);
            var animRect = spawnedMovableRect.rectTransform;

            spawnedMovableRect.sprite = itemInfo.icon;

            // Viewport coordinates run from 0 to 1 and are scaled by the parent's size, so (0.5,
            // 0.25) in an 800x600 parent gives (400, 150). The icon is then reparented keeping its
            // world position.
            var pos = _cam.WorldToViewportPoint(_state.transform.position);
            animRect.localPosition = new Vector2(pos.x * movableRectParent.rect.width, pos.y * movableRectParent.rect.height);
            animRect.SetParent(transform.parent, true);

            yield return new WaitForSeconds(pickupWaitStart);

            var startPos = (Vector2)animRect.localPosition;
            animRect.gameObject.SetActive(true);

            while (animTime < animMaxTime)
            {
                // The position eases toward the widget along the lerp curve, plus an arc of the
                // height curve times the parent's height.
                animRect.localPosition = Vector2.Lerp(startPos, _myRectTransform.localPosition, pickupLerpCurve.Evaluate(animTime)) + Vector2.up * pickupHeightCurve.Evaluate(animTime) * movableRectParent.rect.height;
                animRect.localScale = pickupScaleCurve.Evaluate(animTime) * Vector3.one;

                animTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // The count and the end action run only after the flight. Then the optional tween
            // plays, and the icon lingers for pickupWaitEnd before it is destroyed.
            _UpdateCounter();

            OnEnd?.Invoke();

            if (tweeenAnim)
            {
                tweeenAnim.Play();
            }

            yield return new WaitForSeconds(pickupWaitEnd);

            Destroy(animRect.gameObject);
        }

        protected virtual void _UpdateCounter()
        {
            count.text = _displayedQuantity.ToString();
        }
    }
}
