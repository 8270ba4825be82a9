// Stand-in for Unity's UnityEngine.ISerializationCallbackReceiver (called around JsonUtility and Instantiate copies).
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
