/*
 * A serializable pair that maps a scene name to the asset bundle holding it; the default
 * constructor uses empty strings instead of nulls.
 */
namespace TalviNix.Assets
{
    [System.Serializable]
    public class SceneBundleRemap
    {
        public string sceneName;
        public string bundleName;

        public SceneBundleRemap()
        {
            sceneName = "";
            bundleName = "";
        }

        public SceneBundleRemap(string scene, string bundle)
        {
            sceneName = scene;
            bundleName = bundle;
        }
    }
}
