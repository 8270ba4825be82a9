/*
 * Floating nameplate for the boss avatar. Setup shows the player's name only in online mode for a
 * non-bot player, detaches the HUD from its parent and, one frame later, disables the nameplate
 * layout components. LateUpdate then moves the HUD to the avatar's position each frame and passes
 * the nameplate to GameCamera.FaceMe.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TalviNix
{
    public class BossMiniHud : AvatarHud
    {
        public RectTransform nameplatePanel;
        public TMP_Text nameText;
        public Image nameplateBg;
        public UIBehaviour[] nameplateLayputControllers;

        public int maxCharacterCount = 16;

        public override void Setup()
        {
            base.Setup();

            if (GameManagers.ModeManager.IsOnlineMode() && !_avatar.AvatarState.player.character.RoomPlayer.IsBot())
            {
                string player_name = _avatar.AvatarState.player.character.RoomPlayer.Description.name;
                nameText.text = _Elipsis(player_name);
                nameText.enabled = true;
            }
            else
            {
                nameText.name = string.Empty;
                nameText.enabled = false;
                nameplatePanel.gameObject.SetActive(false);
            }

            transform.SetParent(null);

            StartCoroutine(DelayedHud(() =>
            {
                for (int i = nameplateLayputControllers.Length - 1; i >= 0; i--)
                {
                    nameplateLayputControllers[i].enabled = false;
                }
            }));
        }

        /// <summary>
        /// Cuts names longer than maxCharacterCount and appends an ellipsis; with the default of
        /// 16, a 20-character name keeps its first 16 characters plus "…".
        /// </summary>
        private string _Elipsis(string source)
        {
            return source.Length > maxCharacterCount ? source.Substring(0, maxCharacterCount) + "…" : source;
        }

        protected void LateUpdate()
        {
            if (_avatar != null)
            {
                transform.position = _avatar.transform.position;
            }

            if (GameCamera.instance)
            {
                GameCamera.instance.FaceMe(nameplatePanel);
            }
        }

        /// <summary>
        /// Waits one frame before invoking the action; a null action is skipped.
        /// </summary>
        internal static IEnumerator DelayedHud(Action onAction)
        {
            yield return null;
            onAction?.Invoke();
        }
    }
}
