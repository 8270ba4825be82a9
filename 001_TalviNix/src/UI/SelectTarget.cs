/*
 * Switches a UI element between a selected and a deselected look by setting its Image color, when
 * an Image exists, and a uniform scale; Awake starts it deselected.
 */
using UnityEngine;
using UnityEngine.UI;


namespace TalviNix.UI
{
public class SelectTarget : MonoBehaviour
{
    public Color selectColor, deselectColor;

    public float selectSize = 1, deselectSize = 0.98f;

    Image _image;

    public void Awake()
    {
        _image = GetComponent<Image>();
        Deselect();
    }
    public void Select()
    {
        if (_image)
            _image.color = selectColor;

        transform.localScale = Vector3.one * selectSize;
    }

    public void Deselect()
    {
        if (_image)
            _image.color = deselectColor;

        transform.localScale = Vector3.one * deselectSize;
    }
}
}
