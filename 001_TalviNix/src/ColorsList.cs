/*
 * Editor-created asset that holds only a plain array of colors, made from the asset menu path in
 * the attribute.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ColorsList", menuName = "TalviNix/Config/Misc/ColorsList")]
public class ColorsList : ScriptableObject {

    // ---------------------------------------------------------------------- 
    // public  
    // ---------------------------------------------------------------------- 

    public Color[] colors;
}
