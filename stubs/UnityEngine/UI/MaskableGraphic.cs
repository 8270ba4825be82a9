// Stand-in for Unity's UnityEngine.UI.MaskableGraphic: a graphic that masks may clip (no clipping is drawn here).
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
        protected MaskableGraphic() { }
    }
}
