// Stand-in for the post-processing package's PostProcessVolume: its profile, kept (no image is processed).
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessVolume : MonoBehaviour
    {
        private PostProcessProfile _profile;

        public PostProcessProfile sharedProfile;

        /// <summary>This volume's own copy of the shared profile, made on first use (settings changed on it affect this volume only).</summary>
        public PostProcessProfile profile
        {
            get
            {
                if (_profile == null && sharedProfile != null) _profile = sharedProfile.Copy();
                return _profile;
            }
        }
    }
}
