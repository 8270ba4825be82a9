// Stand-in for Unity's UnityEngine.RenderSettings: the scene's fog, ambient and sky settings, kept.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class RenderSettings
    {
        static RenderSettings()
        {
            Engine.Resetting += Reset;
            Reset();
        }

        private static void Reset()
        {
            fogColor = Color.gray;
            fogStartDistance = 0f;
            fogEndDistance = 300f;
            ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
            ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
            ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
            skybox = null;
            defaultReflectionMode = DefaultReflectionMode.Skybox;
        }

        /// <summary>
        /// These only keep the value they are given; Unity's also change the scene's fog, lighting
        /// and sky when it is rendered.
        /// </summary>
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static Material skybox { get; set; }
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
    }
}
