/*
 * Registers itself as the game-wide custom parameters manager on Awake and passes readiness, the
 * parameter list, seeking and container registration through to a CustomParamsManager on the same
 * GameObject. SyncParameters has an empty body, so calling it has no effect.
 */
using TalviNix.CustomParameters;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.CustomParameters
{
    public class LocalCustomParamsManager : MonoBehaviour, ICustomParamsManager
    {
        private CustomParamsManager _paramsManager;

        public bool ParamsReady { get => _paramsManager.ParamsReady; }
        public List<ISerialisedModifiableParam> SerialisedModifiables { get => _paramsManager.SerialisedModifiables; }

        public void SeekParameters()
        {
            _paramsManager.SeekParameters();
        }

        private void Awake()
        {
            GameManagers.CustomParams = this;
            // Every member dereferences _paramsManager, so a CustomParamsManager component must
            // sit on this GameObject by the time Awake runs.
            if(_paramsManager == null)
            {
                _paramsManager = GetComponent<CustomParamsManager>();
            }
            
        }

        private void OnDestroy()
        {
            // The global slot is cleared only while it still holds this instance, so a manager
            // that registered later is left in place.
            if(GameManagers.CustomParams != null && GameManagers.CustomParams.GetHashCode() == GetHashCode())
            {
                GameManagers.CustomParams = null;
            }
        }

        public bool AddContainer(IModifiableContainer container)
        {
            return _paramsManager.AddContainer(container);
        }

        public void SyncParameters()
        {
        }
    }
}
