/*
 * A selectable digit that steps its value through a wrapping range on navigation input or external
 * calls. It shows the value in a text field and reports each change through OnChange with its
 * input id. Every change path goes through the Value setter, which does the wrapping and the
 * display update.
 */
using TalviNix;

using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
public class PasswordDigitInput : Selectable {
    public enum Orientation {
        horizontal,
        veritcal
    }

    //========================================
    //refernces
    [Header("References")]
    public Text digitDisplay;

    //========================================
    //parameters
    [Header("Parameters")]
    public int minValue = 0;
    /// <summary>
    /// Inclusive bounds; the setter wraps values across them.
    /// </summary>
    public int maxValue = 9;
    public Orientation orientation;

    //========================================
    //fields
    private int _value = 0;
    private int _inputId = 0;

    /// <summary>
    /// Receives the input id and the current value; raised after navigation and external changes.
    /// </summary>
    public System.Action<int, int> OnChange;

    //========================================
    //interface
    public int Value
    {
        set
        {
            // Wraps into the inclusive range: with bounds 0 to 9 the range is 10, so 10 becomes 0
            // + (10 + 10) % 10 = 0 and -1 becomes (10 - 1) % 10 = 9.
            int range = maxValue - minValue + 1;
            _value = minValue + (range + value - minValue) % range;
            // C# % keeps the dividend's sign, so values more than one range below minValue land
            // below it; the clamp pins them, e.g. -11 gives -1 and then 0.
            _value = Mathf.Clamp(_value, minValue, maxValue);
            _UpdateVisuals();
        }
        get
        {
            return _value;
        }
    }

    //========================================
    //overrides
    public override void OnMove(UnityEngine.EventSystems.AxisEventData eventData)
    {
        base.OnMove(eventData);

        // In horizontal orientation Up increments and Down decrements; in veritcal orientation
        // Right increments and Left decrements.
        if (orientation == Orientation.horizontal)
        {
            switch (eventData.moveDir)
            {
                case UnityEngine.EventSystems.MoveDirection.Up:
                    SoundManager.Play(SoundManager.UIEvent.SelectNext);
                    Value++;
                    break;
                case UnityEngine.EventSystems.MoveDirection.Down:
                    SoundManager.Play(SoundManager.UIEvent.SelectPrevious);
                    Value--;
                    break;
            }
        }
        else if (orientation == Orientation.veritcal)
        {
            switch (eventData.moveDir)
            {
                case UnityEngine.EventSystems.MoveDirection.Left:
                    SoundManager.Play(SoundManager.UIEvent.SelectPrevious);
                    Value--;
                    break;
                case UnityEngine.EventSystems.MoveDirection.Right:
                    SoundManager.Play(SoundManager.UIEvent.SelectNext);
                    Value++;
                    break;
            }
        }

        // Raised after every move event, including directions that left the value unchanged.
        if (OnChange != null)
        {
            OnChange(_inputId, _value);
        }
    }

    public void OnExternalChange(int direction)
    {
        // Direction may be any size and wraps through the setter; zero plays the next sound.
        Value += direction;

        if (direction >= 0)
        {
            SoundManager.Play(SoundManager.UIEvent.SelectNext);
        }
        else
        {
            SoundManager.Play(SoundManager.UIEvent.SelectPrevious);
        }

        if (OnChange != null)
        {
            OnChange(_inputId, _value);
        }
    }

    //========================================
    //private
    private void _UpdateVisuals()
    {
        digitDisplay.text = Value.ToString();
    }
}
}
