// Stand-in for TextMeshPro's TMPro.TextMeshPro: TMP text placed in the world (outside a canvas).
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
        protected TextMeshPro() { }
    }
}
