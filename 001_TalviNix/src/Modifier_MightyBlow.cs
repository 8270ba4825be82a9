/*
 * Counts repeated applications of mighty blow. When the count reaches the configured stack, it
 * incapacitates the owner for 4 seconds, directed away from the last issuer, and on success sends
 * the gankorama command to the effect side.
 */
using UnityEngine;

namespace TalviNix
{
  public class Modifier_MightyBlow : Modifier
  {
    /// <summary>
    /// Starts at 1 for the first application, and each Refresh adds one. With the default count of
    /// 2, the first refresh triggers. The == check fires only on that exact count, not on later
    /// refreshes.
    /// </summary>
    private int _stack = 1;
    private ModifierParams_MightyBlow _config;
    public const ushort e_gankorama = 10;

    private AvatarStateModifierStack _avatarStateStack;

    public override void Setup(int id, ModifierStack modifStack)
    {
      base.Setup(id, modifStack);
      _config = (ModifierParams_MightyBlow)_parameters;
      _avatarStateStack = _modifierStack as AvatarStateModifierStack;
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
    }

    public override void Refresh()
    {
      _stack++;
      base.Refresh();

      if (_stack == _config.megaDamageStackCount)
      {
        Entity entity = Entity.FindEntityObject<Entity>(_issuingIds[_issuingIds.Count - 1]);       
        // The direction is horizontal, from the last issuer to this object. If that entity isn't
        // found, it falls back to this object's backward direction.
        var direction = entity != null ? (base.transform.position - entity.transform.position).WithY(0).normalized : -base.transform.forward;
        if (_modifierStack.Incapacitate(4f, direction, _issuingIds))
        {
          _commandEventData.modifierCommandId = e_gankorama;
          SendToEffect(_commandEventData);
        }
      }
    }
  }
}
