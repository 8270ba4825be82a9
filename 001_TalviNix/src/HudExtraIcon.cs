/*
 * Shows a HUD icon's sprite, tint and id with either a count or a hint text; the count overload
 * only relabels and replays the tween when the count differs from the last one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace TalviNix
{
  using UI;
  public class HudExtraIcon : MonoBehaviour
  {
    [Header("References")]
    public Image image;
    public Image imageShadow;
    public TweenAnimator tweenAnimator;
    public TMP_Text extraNumber;
    public bool hideZero = true;
    public int Id { get; protected set; }

    /// <summary>
    /// int.MinValue makes the first count, even 0, register as a change.
    /// </summary>
    private int _oldExtraNumber = int.MinValue;
    public void Setup(Sprite icon, Color color, int id, int extraNumber = 0)
    {
      if (icon == null) return;

      Id = id;
      image.sprite = icon;
      image.color = color;

      if (imageShadow != null)
      {
        imageShadow.sprite = icon;
      }

      if (_oldExtraNumber != extraNumber)
      {
        _oldExtraNumber = extraNumber;

        if(this.extraNumber)
        {
          // With hideZero set, counts 0 and 1 leave the label empty while 3 shows "3".
          this.extraNumber.text = extraNumber > 1 || hideZero == false ? extraNumber.ToString() : "";
          this.extraNumber.color = color;
        }

        // The count is stored even while inactive, so repeating that count later plays nothing.
        if(gameObject.activeInHierarchy)
          tweenAnimator.Play(false);
      }
    }

    /// <summary>
    /// Sets up the icon with an extra hint text instead of a number.
    /// </summary>
    public void Setup(Sprite icon, Color color, int id, string extraText="")
    {
      if (icon == null) return;

      Id = id;
      image.sprite = icon;
      image.color = color;

      if (imageShadow != null)
      {
        imageShadow.sprite = icon;
      }
      
      extraNumber.text = extraText;
    }
  }
}
