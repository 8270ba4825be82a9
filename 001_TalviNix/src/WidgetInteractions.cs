/*
 * A HUD widget that creates interaction hints which follow world anchors, and removes them by id.
 * ShowInteractionHint clones the inactive tooltip prefab under parentPanel, sets it up and stores
 * it under a new id handed back to the caller. The caller passes that id to HideInteractionHint to
 * destroy the hint.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class WidgetInteractions : HUDWidget
    {
        public RectTransform parentPanel;
        public UIFollowingTooltip followingTooltipPrefab;


        /// <summary>
        /// Set in Initialize, not in Awake, so it stays null until the HUD initializes this widget.
        /// </summary>
        public static WidgetInteractions Instance { get; protected set; }

        /// <summary>
        /// Maps each live hint id to its tooltip clone. Entries are added on show and removed on
        /// hide.
        /// </summary>
        private Dictionary<int, UIFollowingTooltip> _runningInteractions;
        private int _messageIdCount = 0;

        protected override void Awake()
        {
            base.Awake();
            _runningInteractions = new Dictionary<int, UIFollowingTooltip>();
            // The prefab stays an inactive template; each clone is switched on when it is created.
            followingTooltipPrefab.gameObject.SetActive(false);
        }

        public override void Initialize()
        {
            base.Initialize();

            Instance = this;
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }

        public void ShowInteractionHint(Transform worldAnchor, string localizedMessage, out int hintId)
        {
            UIFollowingTooltip followingTooltip = Instantiate(followingTooltipPrefab, parentPanel);
            followingTooltip.gameObject.SetActive(true);
            followingTooltip.Setup(worldAnchor, localizedMessage);

            // Ids count up from 0 and are never reused, so an old id cannot hide a newer hint.
            hintId = _messageIdCount++;

            // The caller must keep hintId. Without it the hint can only be destroyed along with
            // its parent panel.
            _runningInteractions.Add(hintId, followingTooltip);
        }

        public void HideInteractionHint(int hintId)
        {
            UIFollowingTooltip followingTooltip;
            if (_runningInteractions.TryGetValue(hintId, out followingTooltip))
            {
                // The entry is removed together with its object, so a repeated hide finds nothing.
                _runningInteractions.Remove(hintId);
                Destroy(followingTooltip.gameObject);
            }
        }
    }
}
