/*
 * Keeps a TextMeshPro text showing the input glyphs bound for a Rewired player's active
 * controller. When actionName is set, the whole text is replaced with that action's sprite tag;
 * otherwise delimited tokens inside localized text are rewritten. A last-active-controller-changed
 * delegate on the player marks the text dirty and redraws it when the device changes, except
 * between keyboard and mouse. SetInputPlayer must run before anything renders, and Awake calls it
 * for the system player when systemPlayer is set.
 */
using System;
using System.Text;
using Rewired;
using TMPro;
using UnityEngine;

namespace TalviNix
{
  public class TextMeshProGlyphParser : MonoBehaviour
  {
    public string actionName;
    public bool systemPlayer;
    public bool ignoreKeyboardGlyphs = false;
  
    protected bool _dirty = true;
    protected TMP_Text _text;
    protected Player _player;
    Controller _controller;
    protected TMP_SpriteAsset _glyphAsset;
    protected LocalizedText _localizedText;
    bool _hookInitialised = false;

    protected virtual void Awake()
    {
      _dirty = true;
      if (systemPlayer)
      {
        SetInputPlayer(ReInput.players.SystemPlayer);
      }      
    }

    void OnEnable()
    {
      _CheckActiveController();
    }

    void OnDisable()
    {
      if (_player != null)
      {
        // Unhooking the delegate and clearing _controller lets _CheckActiveController, called from
        // OnEnable, re-register it and redraw for whichever device is active then.
        _player.controllers.RemoveLastActiveControllerChangedDelegate(_PlayerControllerChanged);
        _hookInitialised = false;
        _controller = null;
      }
    }

    public virtual void SetInputPlayer(Player inputPlayer)
    {
      _player = inputPlayer;
      _text = GetComponent<TMP_Text>();
      if (_text)
      {
        _text.richText = true;
      }

      if (string.IsNullOrEmpty(actionName))
      {
        _localizedText = GetComponent<LocalizedText>();
      }

      if (_localizedText)
      {
        _localizedText.OnLocalizeText += _ParseLocalizedText;
      }

      _CheckActiveController();
    }

    void _CheckActiveController()
    {
      // Once a controller is known, the delegate keeps the text current. _hookInitialised keeps
      // the delegate from being added twice.
      if (_controller != null) return;
      if (_player != null)
      {
        if (!_hookInitialised)
        {
          _hookInitialised = true;
          _player.controllers.AddLastActiveControllerChangedDelegate(_PlayerControllerChanged);
        }
        _PlayerControllerChanged(_player, InputManager.Instance.GetActiveController(_player));
      }
    }

    void _PlayerControllerChanged(Player p, Controller c)
    {
      if (c == null || _player == null) return;

      if (_controller != c)
      {
        _dirty = true;
        // Keyboard and mouse glyphs both come from the keyboard-then-mouse search in
        // _GetGlyphToken, so a switch between them leaves nothing to redraw.
        if (InputManager.Instance.IsKeyboardOrMouse(c) && 
          InputManager.Instance.IsKeyboardOrMouse(_controller))
        {
          _dirty = false;
        }
        _controller = c;
      }

      if (!_dirty)
      {
        return;
      }
    
      if (_player == null)
      {
        _text.text = "Error";
        return;
      }

      if (!string.IsNullOrEmpty(actionName))
      {
        _ParseActionName();
      }
      else
      {
        // Without actionName the text is refreshed by re-localizing. Glyph tokens in localized
        // text are expanded by _ParseLocalizedText, the OnLocalizeText handler.
        if (_localizedText)
        {
          _localizedText.Localize();
        }
      }
    }

    protected void _ParseActionName()
    {
      if (_player == null || _controller == null || GlyphTableManager.Instance == null)
      {
        return;
      }      
      string glyphToken = _GetGlyphToken(actionName);
      _text.spriteAsset = _glyphAsset;
      _text.text = glyphToken;
      _dirty = false;
    }

    void _ParseLocalizedText()
    {
      if (_player == null || _controller == null || GlyphTableManager.Instance == null)
      {
        return;
      }
      
      var baseText = _text.text;
      var parsedText = new StringBuilder();
      var actionName = new StringBuilder();

      // This scans the current text, copying plain characters and replacing each
      // delimiter-enclosed token with glyph tags. A context marker anywhere in a token is dropped
      // and turns the token into a context lookup. For example, with delimiter D and marker M,
      // "Press DJumpD" becomes "Press <sprite=N>", and "DMMoveD" is expanded through
      // _GetContextToken("Move").
      for (int i = 0; i < baseText.Length;)
      {
        if (actionName.Length > 0)
        {
          actionName.Clear();
        }

        var c = baseText[i];
        if (c == GlyphTableManager.Instance.glyphTextDelimiter)
        {
          i++;
          var isContext = false;
          while (i < baseText.Length && baseText[i] != GlyphTableManager.Instance.glyphTextDelimiter)
          {
            if (baseText[i] == GlyphTableManager.Instance.glyphContextMarker)
            {
              isContext = true;
            }
            else
            {
              actionName.Append(baseText[i]);
            }
            i++;
          }
          
          // An unterminated token logs an error but still emits a glyph for the name collected so
          // far, and the following i++ then ends the loop.
          if (i >= baseText.Length)
          {
            Debug.LogError("Glyph token parsing error in text " + 
                           _text.transform.parent .name + "/" + _text.name);
          }

          if (isContext)
          {
            parsedText.Append(_GetContextToken(actionName.ToString()));
          }
          else
          {
            parsedText.Append(_GetGlyphToken(actionName.ToString()));
          }
          i++;
        }
        else
        {
          i++;
          parsedText.Append(c);
        }
      }

      _text.spriteAsset = _glyphAsset;
      _text.text = parsedText.ToString();
      _dirty = false;
    }

    protected string _GetContextToken(string actionName)
    {
      // Context tables are keyed only by Keyboard or Joystick, so the mouse counts as keyboard.
      // Third-person mode is chosen when the current match mode reports a third-person view.
      var type = InputManager.Instance.IsKeyboardOrMouse(_controller) ? ControllerType.Keyboard : ControllerType.Joystick;
      var cm = InputManager.ControlMode.Normal;
      if (GameManagers.Match != null)
      {
        var t = GameManagers.Match.Mode as IThirdPersonViewMode;
        if (t != null && t.IsUsingThirdPersonView())
        {
          cm = InputManager.ControlMode.ThirdPerson;
        }
      }

      var tokens = GlyphTableManager.Instance.GetContextActions(actionName, type, cm);
      if (tokens != null && tokens.Length > 0)
      {
        var result = "";
        // Each returned token becomes its own glyph, joined with " / ". For example, tokens Jump
        // and Evade give "<sprite=a> / <sprite=b>", and no tokens give an empty string.
        for (var i = 0; i < tokens.Length; i++)
        {
          if (i > 0)
          {
            result += " / ";
          }
          result += _GetGlyphToken(tokens[i]);
        }
        return result;              
      }
      return "";
    }
  
    ActionElementMap _GetElementMap(InputAction action, Controller _controller, bool fullAxis, Pole contribution)
    {
      // A button takes the first element mapped to the action on that controller. An axis needs a
      // full-range axis element when fullAxis is set, or else an element contributing in the
      // requested pole.
      if (action.type == InputActionType.Button)
      {
        return _player.controllers.maps.GetFirstElementMapWithAction(_controller, action.id, false);
      }
      else if (action.type == InputActionType.Axis)
      {
        foreach (ActionElementMap map in _player.controllers.maps.ElementMapsWithAction(_controller, action.id, false))
        {
          if (fullAxis && (map.axisRange != AxisRange.Full || map.elementType != ControllerElementType.Axis)) continue;
          if (!fullAxis && map.axisContribution != contribution) continue;
          return map;
        }
      }
      return null;
    }
  
    protected virtual string _GetGlyphToken(string actionName)
    {
      if (InputManager.Instance.IsKeyboardOrMouse(_controller) && 
          ignoreKeyboardGlyphs)
      { 
        return "";
      }
    
      // Support for basic poles
      var isFullAxis = true;
      var actionPole = Pole.Positive;
      // A trailing + or - selects one pole of an axis action; for example, "MoveHorizontal-" looks
      // up the negative-pole element of MoveHorizontal. Without a suffix the full axis is
      // required. TrimEnd strips every trailing copy of the sign.
      if (actionName.EndsWith("+"))
      {
        actionPole = Pole.Positive;
        isFullAxis = false;
        actionName = actionName.TrimEnd('+');
      }
      else if (actionName.EndsWith("-"))
      {
        actionPole = Pole.Negative;
        isFullAxis = false;
        actionName = actionName.TrimEnd('-');
      }

      // Get the first Element Map found
      InputAction action = ReInput.mapping.GetAction(actionName);
      if (action != null)
      {
        var searchCntl = _controller;
        ActionElementMap actionMap = null;
        // Keyboard and mouse users get the keyboard binding if one exists, and otherwise the mouse
        // binding. searchCntl records which device matched, so the glyph is looked up for that
        // device.
        if (InputManager.Instance.IsKeyboardOrMouse(_controller))
        {
          searchCntl = ReInput.controllers.Keyboard;
          actionMap = _GetElementMap(action, searchCntl, isFullAxis, actionPole);
          if (actionMap == null)
          {
            searchCntl = ReInput.controllers.Mouse;
            actionMap = _GetElementMap(action, searchCntl, isFullAxis, actionPole);
          }
        }
        else
        {
          actionMap = _GetElementMap(action, searchCntl, isFullAxis, actionPole);
        }
        if (actionMap != null)
        {
          var result = GlyphTableManager.Instance.GetGlyphId(searchCntl, actionMap, true);
          if (result != null)
          {
            // _glyphAsset ends up as the atlas of the last glyph resolved, and it becomes null
            // when that atlas is not a TMP_SpriteAsset. Both render paths assign it to the text
            // only after all tokens are built.
            _glyphAsset = result.spriteAtlas == null ? null : result.spriteAtlas as TMP_SpriteAsset;
            return string.Format("<sprite={0}>", result.id);
          }
        }
      }

      return "";
    }
  }
}
