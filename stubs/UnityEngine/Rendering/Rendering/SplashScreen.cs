// Stand-in for Unity's UnityEngine.Rendering.SplashScreen: there is no splash screen, so it has always finished.
namespace UnityEngine.Rendering
{
    public static class SplashScreen
    {
        public static bool isFinished => true;
    }
}
