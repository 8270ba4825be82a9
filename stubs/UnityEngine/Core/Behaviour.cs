// Stand-in for Unity's UnityEngine.Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Engine.OnEnabledChanged(this, value);
            }
        }

        public bool isActiveAndEnabled => _enabled && _gameObject != null && _awoken && _gameObject.activeInHierarchy;

        internal override bool IsEnabledForEngine => _enabled;
    }
}
