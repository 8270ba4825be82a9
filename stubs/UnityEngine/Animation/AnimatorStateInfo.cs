// Stand-in for Unity's UnityEngine.AnimatorStateInfo: which state a layer is in.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_Name;
        internal int m_FullPath;

        public int shortNameHash => m_Name;

        /// <summary>The state's short name or its "Layer.State" path.</summary>
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_Name || hash == m_FullPath;
        }
    }
}
