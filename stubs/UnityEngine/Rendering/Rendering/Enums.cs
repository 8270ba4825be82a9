// Stand-in for the enums of Unity's UnityEngine.Rendering that the game names.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }

    public enum CameraEvent
    {
        BeforeImageEffects = 12
    }

    public enum BuiltinRenderTextureType
    {
        None = 0,
        CameraTarget = 2
    }

    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }

    public enum DefaultReflectionMode
    {
        Skybox = 0
    }
}
