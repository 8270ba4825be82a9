/*
 * Shows, as a TextMesh Pro sprite tag, the glyph of the input currently bound to one action for a
 * given controller type and axis range, and passes clicks on its button to registered handlers.
 * Reparse looks up the binding through GetActionElementPlayer, asks GlyphTableManager for a sprite
 * id and its atlas, and writes the tag into the text. Keyboard and mouse lookups use
 * InputManager's KeyboardAndMousePlayer and check its keyboard map before its mouse map. Any other
 * controller type reads player 0's first joystick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace TalviNix
{
    public class ControlsMappingEntry : TextMeshProGlyphParser
    {
        [Header("Parameters")]
        public ControllerType        controllerType;
        public AxisRange             axisRange;

        public string                categoryName;
        public bool                  isButton;
        
        [Header("References")]
        public Button                button;

        /// <summary>
        /// Multicast handlers, each called with this entry on click. They add up across AddListener
        /// calls until RemoveAllListeners clears them.
        /// </summary>
        private Action<ControlsMappingEntry> _onClickActions;
        
        protected override void Awake()
        {
            base.Awake();
            
            if(button)
			{
				// The click is wired only here, so without a referenced Button no handler is ever
				// invoked.
				button.onClick.AddListener(_OnButtonClick);
			}
        }

        public void RemoveAllListeners() { _onClickActions = null; }

        public void AddListener(Action<ControlsMappingEntry> onButtonSubmit)
		{
            _onClickActions += onButtonSubmit;
		}

        /// <summary>
        /// Copies only the binding parameters. The button, the handlers and the displayed text stay
        /// as they are, so call Reparse afterwards to show the copied binding.
        /// </summary>
        public void CopyFrom(ControlsMappingEntry otherEntry)
		{
            controllerType = otherEntry.controllerType;
            axisRange      = otherEntry.axisRange;
            categoryName   = otherEntry.categoryName;
            isButton       = otherEntry.isButton;
            actionName     = otherEntry.actionName;
		}
        
        private void _OnButtonClick()
		{
            if (_onClickActions != null)
			{
				_onClickActions(this);
			}
		}
        
        public void Reparse()
		{
            // The token is built first because _GetGlyphToken sets _glyphAsset, which is assigned
            // to the text just below.
            string glyphToken = _GetGlyphToken(actionName);

            if (_text == null)
			{
				// Falls back to the component on this object when the text reference is still
				// unset.
				_text = GetComponent<TMPro.TMP_Text>();
			}

            _text.richText     = true;
			_text.spriteAsset  = _glyphAsset;
			_text.text         = glyphToken;

			_dirty = false;
		}

        /// <summary>
        /// Returns an empty string when there is no binding or no glyph, which blanks the text. In
        /// that case _glyphAsset keeps whatever the previous lookup set.
        /// </summary>
        protected override string _GetGlyphToken(string actionName)
        {
            ControllerMap map;
            ActionElementMap aem = GetActionElementPlayer(actionName, out map);
            
            if (aem != null)
            {
                GlyphTableManager.GlyphResult result = GlyphTableManager.Instance.GetGlyphId(map.controller, aem, true);
                
                if (result != null)
                {
                    _glyphAsset = result.spriteAtlas as TMPro.TMP_SpriteAsset;
                    // For example, a result id of 12 yields "<sprite=12>".
                    return $"<sprite={result.id}>";
                }
            }

            return "";
        }

        /// <summary>
        /// The action name must exist, because action.id is read without a check. The out map
        /// receives the controller map that was searched last, and it is null only in the
        /// no-joystick case.
        /// </summary>
        public ActionElementMap GetActionElementPlayer(string actionName, out ControllerMap map)
        {
            InputAction action = ReInput.mapping.GetAction(actionName);

            if(controllerType == ControllerType.Keyboard || controllerType == ControllerType.Mouse)
			{
                ActionElementMap keyAem = null;
				Controller       controller;

				var constKeyboardMousePlayer = InputManager.Instance.KeyboardAndMousePlayer;

                controller = constKeyboardMousePlayer.controllers.Keyboard;
                map        = constKeyboardMousePlayer.controllers.maps.GetMap(ControllerType.Keyboard, controller.id, categoryName, "Default");

                foreach(ActionElementMap kaem in map.ElementMapsWithAction(action.id))
                {
                    // The first element shown in the field for this entry's axis range wins. This
                    // is how the positive and negative halves of a split axis get different
                    // glyphs.
                    if (kaem.ShowInField(axisRange))
					{
                        keyAem = kaem;
                        break;
					}
                }

                if (keyAem != null)
                {
                    return keyAem;
                }

                // The mouse is searched only when the keyboard has no match. The map then refers
                // to the mouse map even if nothing is found there.
                controller = constKeyboardMousePlayer.controllers.Mouse;
                map        = constKeyboardMousePlayer.controllers.maps.GetMap(ControllerType.Mouse   , controller.id, categoryName, "Default");
                
                foreach(ActionElementMap maem in map.ElementMapsWithAction(action.id))
                {
                    if (maem.ShowInField(axisRange))
					{
                        keyAem = maem;
                        break;
					}
                }

                return keyAem;
            }
            else
			{
                // Gamepad bindings are always read from player 0's first joystick. With no
                // joystick, there is no map and no binding to return.
                var player = ReInput.players.GetPlayer(0);
                Controller joystick = _GetJoystick(player);
                if (joystick == null)
                {
                    map = null;
                    return null;
                }
                map        = player.controllers.maps.GetMap(joystick, categoryName, "Default");
                
                ActionElementMap joyAem = null;
                
                foreach(ActionElementMap jaem in map.ElementMapsWithAction(action.id))
                {
                    if (jaem.ShowInField(axisRange))
					{
                        joyAem = jaem;
                        break;
					}
                }

                return joyAem;
            }
        }

        /// <summary>
        /// Only the first assigned joystick counts. Null means the player has none.
        /// </summary>
        Controller _GetJoystick(Player player)
        {
            if (player.controllers.joystickCount > 0)
                return player.controllers.Joysticks[0];
                
            return null;
        }

        /// <summary>
        /// Returns whatever the last Reparse wrote.
        /// </summary>
        public string GetDisplayedText() { return _text.text; }
    }
}
