// Stand-in for Bolt's IState: the replicated state of an entity, with change callbacks by property name.
using UnityEngine;

namespace Bolt
{
    public interface IState
    {
        void AddCallback(string path, PropertyCallbackSimple callback);
        void SetTransforms(NetworkTransform transform, Transform simulate);
    }
}
