/*
 * Builds a TextMeshPro string from one or more text assets and swaps delimited glyph tokens for
 * sprite tags that match the controller the system player last used. Setup flattens each content's
 * entries into one markup buffer, applying styles, localization and moniker substitutions.
 * SetHighlight(true) subscribes to Rewired's last-active-controller change and picks a glyph
 * sprite asset. When a sprite asset is found on activation or on a controller change,
 * RefreshString parses the buffer into <sprite=N> tags and writes the text and sprite asset to
 * textOutput. Setup must run before the tab is highlighted, because RefreshString reads the buffer
 * that Setup creates.
 */
using TalviNix.UI;
using System;
using System.Collections.Generic;
using System.Text;
using Rewired;
using TMPro;
using UnityEngine;

namespace TalviNix.Utils
{
    /// <summary>
    /// Component for display GrandTextMeshContents and handles all the controller icons substitutions inside a text
    /// asset.
    /// </summary>
    public partial class GrandTextMesh : MonoBehaviour, IMenuTab, IPlatformAssetTarget
    {
        /// <summary>
        /// One text piece of a content asset: its string, which is either a localization key or
        /// literal text depending on its style, plus the styleId of that style.
        /// </summary>
        [Serializable]
        public class GrandTextEntry
        {
            public string localizedString;
            public int style;
        }

        /// <summary>
        /// Presentation rule looked up by styleId: richTextFormat is appended just before the
        /// entry's text, newLine asks for a line break before it, and localize decides whether the
        /// string is treated as a localization key.
        /// </summary>
        [Serializable]
        public class GrandTextStyle
        {
            public int styleId;
            public string richTextFormat;
            public bool newLine;
            public bool localize;
        }

        public int TabIdx { get; set; }
        public IMenuTabHandler ParentMenu { get; set; }
        public List<GrandTextMeshContent> contents;
        public TMP_Text textOutput;

        /// <summary>
        /// Rebuilt for each content in Setup, so a style id only applies within the content that
        /// declares it.
        /// </summary>
        private Dictionary<int, GrandTextStyle> _styles;
        /// <summary>
        /// Unparsed markup assembled by Setup; RefreshString reads it, so calling RefreshString
        /// before Setup throws.
        /// </summary>
        private StringBuilder _stringBuilder;
        /// <summary>
        /// Last sprite asset found for a controller; it stays unchanged when a lookup finds none.
        /// </summary>
        private TMP_SpriteAsset _glyphsTable;
        /// <summary>
        /// Tracks whether the controller-change delegate is currently subscribed.
        /// </summary>
        private bool _tabActive;


        public void Setup(int tabIdx)
        {
            TabIdx = tabIdx;
            _styles        = new Dictionary<int, GrandTextStyle>();
            _stringBuilder = new StringBuilder();

            var firstEntry = true;

            foreach (var content in contents)
            {
                _styles.Clear();
                for (var i = 0; i < content.styles.Count; i++)
                {
                    // Within one content, a duplicate styleId makes Dictionary.Add throw; two
                    // different contents may reuse the same id.
                    _styles.Add(content.styles[i].styleId, content.styles[i]);
                }
                
                foreach (var item in content.textEntries)
                {
                    // An entry whose style id is absent from its content throws
                    // KeyNotFoundException here.
                    var style = _styles[item.style];
                    var text  = style.localize ? LocalizationManager.Instance.TryGetLocalizedText(item.localizedString) : item.localizedString;

                    // The tag check runs on the text after localization. An entry whose moniker
                    // tag cannot be filled is dropped completely, including its style format.
                    if (!_CheckSubstitutions(ref text)) continue;

                    // The first appended entry never gets a line break. AppendLine writes the
                    // format and then the break, so the break falls between the format and the
                    // text: format "<b>" and text "Hi" become "<b>", a line break, then "Hi".
                    if (!firstEntry && style.newLine)
                    {
                        _stringBuilder.AppendLine(style.richTextFormat).Append(text);
                    }
                    else
                    {
                        _stringBuilder.Append(style.richTextFormat).Append(text);
                        // The first appended entry always takes this branch, so clearing the flag
                        // only here is enough.
                        firstEntry = false;
                    }
                }
            }
        }

        /// <summary>
        /// Compares the whole entry text with each tag, so a tag inside longer text is left as it
        /// is. Returns false only when a tag matches and there is no active user; any other text
        /// passes through unchanged.
        /// </summary>
        private bool _CheckSubstitutions(ref string text)
        {
            switch (text)
            {
                case GrandTextMeshContent.c_monikerSubstitution:
                    var user = GameManagers.Platform.Users.GetActiveUser();
                    if (user == null)
                    {
                        return false;
                    }
                    else
                    {
                        text = user.Moniker;
                        return true;
                    }
                case GrandTextMeshContent.c_monikerSpaceSubstitution:
                    user = GameManagers.Platform.Users.GetActiveUser();
                    if (user == null)
                    {
                        return false;
                    }
                    else
                    {
                        // The space variant outputs a single space instead of the name, but only
                        // when an active user exists.
                        text = " ";
                        return true;
                    }
            };

            return true;
        }

        public void OnResetTab()
        {
        }

        public void OnCloseParentMenu(bool discardChanges)
        {
        }

        public void SetHighlight(bool hlState)
        {
            // enabled follows the highlight on every call, even when the active state does not
            // change.
            enabled = hlState;

            // Returning early here keeps the same delegate from being subscribed twice.
            if (_tabActive == hlState) return;

            _tabActive = hlState;

            if (_tabActive)
            {
                ReInput.players.SystemPlayer.controllers.AddLastActiveControllerChangedDelegate(_OnSysPlayerActiveControllerChange);
                // Refreshes only if the current controller has a sprite asset; otherwise
                // textOutput keeps what it showed before.
                if (_GetGlyphsTable(ReInput.players.SystemPlayer.controllers.GetLastActiveController(), ref _glyphsTable))
                {
                    RefreshString();
                }
            }
            else
            {
                var players = ReInput.players;
                // Null checks guard the unsubscribe when Rewired's player list, system player or
                // its controllers are unavailable.
                if (players != null && players.SystemPlayer != null && players.SystemPlayer.controllers != null)
                {
                    players.SystemPlayer.controllers.RemoveLastActiveControllerChangedDelegate(_OnSysPlayerActiveControllerChange);
                }
            }
        }

        public void RefreshString()
        {
            // Each call uses a fresh buffer and leaves the Setup buffer untouched, so the same
            // tokens can be resolved again on every controller change.
            var parsedText = new StringBuilder();

            _ParseGlyphs(_stringBuilder, ref parsedText);

            // The sprite asset is set before the text so the <sprite=N> indices refer to the table
            // chosen for the current controller.
            textOutput.spriteAsset = _glyphsTable;
            textOutput.text        = parsedText.ToString();
        }

        private void _OnSysPlayerActiveControllerChange(Player player, Controller controller)
        {
            if (_GetGlyphsTable(controller, ref _glyphsTable))
            {
                RefreshString();
            }
        }

        /// <summary>
        /// Copies characters and replaces each delimiter-enclosed name with its glyph markup. If
        /// the delimiter were '|', "Press |Jump| now" would become "Press ", then Jump's sprite
        /// tag, then " now". A context marker anywhere inside the token is removed from the name
        /// and switches the lookup to context actions.
        /// </summary>
        void _ParseGlyphs(StringBuilder stringBuilder, ref StringBuilder outStringBuilder)
        {
            var  glyphNameStringBuilder = new StringBuilder();
            bool needsContext;

            outStringBuilder.Clear();

            for (var index = 0; index < stringBuilder.Length;)
            {
                if (glyphNameStringBuilder.Length > 0)
                {
                    glyphNameStringBuilder.Clear();
                }

                var character = stringBuilder[index];

                if (character == GlyphTableManager.Instance.glyphTextDelimiter)
                {
                    ++index;
                    needsContext = false;
                    for (; index < stringBuilder.Length && stringBuilder[index] != GlyphTableManager.Instance.glyphTextDelimiter; ++index)
                    {
                        if (stringBuilder[index] == GlyphTableManager.Instance.glyphContextMarker)
                        {
                            needsContext = true;
                        }
                        else
                            glyphNameStringBuilder.Append(stringBuilder[index]);
                    }

                    // If the token has no closing delimiter, it logs an error, still emits a glyph
                    // for the name collected so far, and the loop then ends.
                    if (index >= stringBuilder.Length)
                        Debug.LogError("Glyph token parsing error in text " + transform.parent.name);

                    if (needsContext)
                        outStringBuilder.Append(_GetContextToken(glyphNameStringBuilder.ToString()));
                    else
                        outStringBuilder.Append(_GetGlyphToken(glyphNameStringBuilder.ToString()));

                    // Skips the closing delimiter.
                    ++index;
                }
                else
                {
                    ++index;
                    outStringBuilder.Append(character);
                    continue;
                }
            }
        }

        /// <summary>
        /// Resolves a context name to every action listed for the current device kind and control
        /// mode. Keyboard or mouse maps to Keyboard and anything else to Joystick; the mode is
        /// ThirdPerson only when a match runs a third-person-capable mode that is using that view.
        /// </summary>
        string _GetContextToken(string token)
        {
            var controllerType     = (InputManager.Instance.IsKeyboardOrMouse(ReInput.players.SystemPlayer.controllers.GetLastActiveController()) ? ControllerType.Keyboard : ControllerType.Joystick);
            var inputManagerScheme = InputManager.ControlMode.Normal;

            if (GameManagers.Match != null)
            {
                if (GameManagers.Match.Mode is IThirdPersonViewMode view)
                {
                    if (view.IsUsingThirdPersonView())
                    {
                        inputManagerScheme = InputManager.ControlMode.ThirdPerson;
                    }
                }
            }

            var actions = GlyphTableManager.Instance.GetContextActions(token, controllerType, inputManagerScheme);

            if (actions != null && actions.Length > 0)
            {
                var result = "";
                for (var i = 0; i < actions.Length; i++)
                {
                    // Glyphs are joined with " / ": actions Jump and Dash give "<sprite=3> /
                    // <sprite=7>" when their ids are 3 and 7. An action with no glyph still adds
                    // its separator.
                    if (i > 0) result += " / ";
                    result += _GetGlyphToken(actions[i]);
                }

                return result;
            }
            else
                return "";
        }

        /// <summary>
        /// Takes the sprite atlas of the controller's glyph map; false when there is none.
        /// </summary>
        bool _GetGlyphsTable(Controller controller, ref TMP_SpriteAsset glyphsTable)
        {
            // Returns false when the glyph manager or a sprite-asset atlas is missing, and in that
            // case leaves the ref argument as it was.
            var map = GlyphTableManager.Instance ? GlyphTableManager.Instance.GetGlyphMap(controller) : null;
            if (map == null || !(map.spriteAtlas is TMP_SpriteAsset)) return false;
            glyphsTable = (TMP_SpriteAsset)map.spriteAtlas;
            return true;
        }

        /// <summary>
        /// A trailing "+" or "-" asks for one pole of an axis, and no suffix asks for the full
        /// axis. TrimEnd removes every trailing copy, so "Move--" looks up "Move". An unknown
        /// action name yields an empty string.
        /// </summary>
        string _GetGlyphToken(string actionName)
        {
            var fullAxis     = true;
            var contribution = Pole.Positive;

            if (actionName.EndsWith("+"))
            {
                contribution = Pole.Positive;
                fullAxis     = false;
                actionName   = actionName.TrimEnd('+');
            }
            else if (actionName.EndsWith("-"))
            {
                contribution = Pole.Negative;
                fullAxis     = false;
                actionName   = actionName.TrimEnd('-');
            }

            var activeController = ReInput.players.SystemPlayer.controllers.GetLastActiveController();
            var inputAction      = ReInput.mapping.GetAction(actionName);

            if (inputAction == null)
            {
                return "";
            }

            var controller = activeController;
            ActionElementMap elementMap = null;

            // For keyboard or mouse input, keyboard bindings are tried first and mouse bindings
            // second. controller follows whichever device matched, so the glyph lookup below uses
            // the right device.
            if (InputManager.Instance.IsKeyboardOrMouse(activeController))
            {
                controller = ReInput.controllers.Keyboard;
                elementMap = _GetElementMap(inputAction, controller, fullAxis, contribution);

                if (elementMap == null)
                {
                    controller = ReInput.controllers.Mouse;
                    elementMap = _GetElementMap(inputAction, controller, fullAxis, contribution);
                }
            }
            else
            {
                elementMap = _GetElementMap(inputAction, controller, fullAxis, contribution);
            }

            if (elementMap != null)
            {
                var res = GlyphTableManager.Instance.GetGlyphId(controller, elementMap, true);

                if (res != null)
                {
                    // The id is an index into the sprite asset that RefreshString assigns to
                    // textOutput.
                    return string.Format("<sprite={0}>", res.id);
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the first matching binding in enumeration order, or null when there is none.
        /// </summary>
        private ActionElementMap _GetElementMap(InputAction inputaction, Controller _controller, bool fullAxis, Pole contribution)
        {
            var player = ReInput.players.GetSystemPlayer();

            if (inputaction.type == InputActionType.Button)
            {
                // Button actions accept any binding of the action on this controller.
                return player.controllers.maps.GetFirstElementMapWithAction(_controller, inputaction.id, false);
            }
            else
            {
                var ems = player.controllers.maps.ElementMapsWithAction(_controller, inputaction.id, false);
                foreach (var elementMap in ems)
                {
                    if (fullAxis)
                    {
                        // A full-axis request only accepts full-range bindings on an axis element.
                        if ((elementMap.axisRange != AxisRange.Full) || (elementMap.elementType != ControllerElementType.Axis))
                            continue;
                        return elementMap;
                    }
                    else
                    {
                        // A single-pole request only checks the contribution sign, so any binding
                        // with that contribution matches, whatever its element type.
                        if (elementMap.axisContribution != contribution)
                            continue;
                        return elementMap;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces all contents with the given asset and ignores key and any other asset type. The
        /// new text only shows after Setup runs again.
        /// </summary>
        public void Set(string key, UnityEngine.Object data)
        {
            var content = data as GrandTextMeshContent;
            if (content != null)
            {
                contents.Clear();
                    contents.Add(content);
            }
        }
    }
}
