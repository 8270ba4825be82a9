using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// An off-screen stage for showing a model in a menu: geometryRoot is where the model is put
    /// and geometryCamera films it.
    /// </summary>
    public class GeometryDisplay : MonoBehaviour
    {
        public Transform geometryRoot;
        public Camera geometryCamera;
    }
}
