// Stand-in for Bolt's PrefabId: the number a networked prefab is known by.
namespace Bolt
{
    public struct PrefabId
    {
        internal readonly int Value;

        public PrefabId(int value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return "[PrefabId:" + Value + "]";
        }
    }
}
