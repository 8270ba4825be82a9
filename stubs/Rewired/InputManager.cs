// Stand-in for Rewired's InputManager component: the scene object that sets ReInput up from its input data and runs Rewired's update.
using Rewired.Data;
using UnityEngine;

namespace Rewired
{
    public class InputManager : MonoBehaviour
    {
        /// <summary>The input data; the host fills it before the object wakes, as the scene would.</summary>
        public UserData userData;

        static InputManager _active;

        void Awake()
        {
            if (_active != null && _active != this)
            {
                // Only one Rewired InputManager runs; a second one removes itself.
                Destroy(gameObject);
                return;
            }
            if (userData == null)
            {
                Debug.LogError("Rewired InputManager has no input data.");
                return;
            }
            _active = this;
            DontDestroyOnLoad(gameObject);
            ReInput.Initialize(userData, GetComponent<UserDataStore>());
        }

        void Update()
        {
            if (_active == this) ReInput.Tick(UpdateLoopType.Update);
        }

        void FixedUpdate()
        {
            if (_active == this) ReInput.Tick(UpdateLoopType.FixedUpdate);
        }

        void OnDestroy()
        {
            if (_active != this) return;
            _active = null;
            ReInput.Shutdown();
        }
    }
}
