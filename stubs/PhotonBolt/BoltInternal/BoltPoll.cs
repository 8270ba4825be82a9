// Stand-in for Bolt's per-frame update: polls Bolt once a frame.
using UnityEngine;

namespace BoltInternal
{
    internal class BoltPoll : MonoBehaviour
    {
        void Update()
        {
            BoltCore.Poll();
        }
    }
}
