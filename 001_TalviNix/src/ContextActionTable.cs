/*
 * An asset that maps an action token to lists of glyph tokens per controller type and control
 * mode, returned split on the separator character.
 */
using Rewired;
using UnityEngine;

namespace TalviNix
{
  [CreateAssetMenu(menuName = "TalviNix/UI/ContextActionTable")]
  public class ContextActionTable : ScriptableObject
  {
    [System.Serializable]
    public class ContextAction
    {
      public ControllerType controllerType;
      public InputManager.ControlMode controlMode;
      public string tokens;
    }
    
    [System.Serializable]
    public class Action
    {
      public string token;
      public ContextAction[] contexts;
    }

    public Action[] actions;
    public char separator = '|';
    
    public string[] GetContextActions(string actionName, ControllerType type, InputManager.ControlMode mode)
    {
      Action action = System.Array.Find(actions, (a) => { return a.token == actionName; });
      if (action != null)
      {
        // The first matching context wins, and a Normal entry matches every mode. So a Normal
        // entry listed before a ThirdPerson one for the same controller type shadows it. Returns
        // null when no action or context matches.
        ContextAction context = System.Array.Find(action.contexts, (c) =>
        {
          return (c.controlMode == InputManager.ControlMode.Normal || c.controlMode == mode) && 
                 c.controllerType == type;
        });
        if (context != null)
        {
          return context.tokens.Split(separator);          
        }
      }
      return null;
    }
  }
}
