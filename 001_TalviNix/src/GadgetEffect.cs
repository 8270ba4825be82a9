using UnityEngine;
using System.Collections;

namespace TalviNix
{
    /// <summary>
    /// Base for Gadget Effects
    /// </summary>
    public class GadgetEffect : AvatarItemEffect
    {
        /// <summary>
        /// Ids for a gadget whose effect declares none, numbered as the ability effects number
        /// theirs: Play and Stop are commands, rStart and rStop the effect's answers.
        /// </summary>
        public enum ItemEvents { Play, Stop, rStart, rStop }

        /// <summary>
        /// Parameters are loaded before base.Setup runs, so the base setup already sees them; an
        /// empty key leaves _parameters unchanged.
        /// </summary>
        public override void Setup(AvatarState owner, int itemId, string paramsKey)
        {
            if(!string.IsNullOrEmpty(paramsKey))
            _parameters = MatchMode.Parameters.GetHeroGadget(paramsKey);
            
            base.Setup(owner, itemId, paramsKey);
            // Only the master listens for resync requests; OnDestroy unregisters under the same
            // condition so the callback is not left behind.
            if (AvatarState.isMaster)
            {
                GameManagers.Events.RegisterCallback("ResReq", OnSyncEvent);
            }
        }
        
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Events may already be gone during teardown, which is why it is null-checked before
            // unregistering.
            if (AvatarState.isMaster && GameManagers.Events != null)
            {
                GameManagers.Events.UnregisterCallback("ResReq", OnSyncEvent);
            } 
        }
        
        private Coroutine _resyncRoutine;
        
        private void OnSyncEvent(IEventData data)
        {
            // A new request restarts the delay instead of queuing a second resync.
            if (_resyncRoutine != null)
            {
                StopCoroutine(_resyncRoutine);
            }

            _resyncRoutine = StartCoroutine(_ResyncRoutine());
        }

        /// <summary>
        /// Override point, run on the master after a resync request arrives.
        /// </summary>
        protected virtual void OnResyncRequest()
        {
            
        }
        
        private IEnumerator _ResyncRoutine()
        {
            // The random real-time delay of 0.05 to 0.3 s spreads the resync replies out instead
            // of sending them all on one frame; real time means time scale does not stretch it.
            yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(0.05f, 0.3f));
            OnResyncRequest();
        }
    }
}
