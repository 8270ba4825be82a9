/*
 * Plays and stops an optional GameSequenceChain, raising OnPlay or OnStop first. With
 * stopWithChain it stops itself when the chain reports it finished. Persistent ones detach to the
 * scene root and survive scene loads.
 */
using UnityEngine;

namespace TalviNix {
    public class GameSequence : MonoBehaviour, IGameSequence {
        public GameSequenceChain chain;

        protected GameSequenceChain _parentChain;
        public GameSequenceChain ParentChain {
            get { return _parentChain; }
            set {
                _parentChain = value;
            }
        }

        public bool stopWithChain = false;

        public bool persistent = false;
        
        public System.Action OnPlay;
        public System.Action OnStop;

        protected bool _playing = false;

        public virtual void Awake() {
            if (chain && stopWithChain) {
                chain.OnChainFinished += Stop;
            }
            if (persistent) {
                // Unparenting comes first because DontDestroyOnLoad only keeps root objects alive.
                gameObject.transform.SetParent(null);
                DontDestroyOnLoad(gameObject);
            }
        }

        public virtual void Play() {
            if (OnPlay != null) OnPlay();
            _playing = true;
            if (chain) {
                chain.Play();
            }
        }

        public virtual void Stop() {
            if (OnStop != null) OnStop();
            _playing = false;
            if (chain) {
                chain.Stop();
            }
        }

        public bool IsPlaying() {
            // Either its own flag or a chain that is still playing keeps this true.
            return _playing || (chain && chain.IsPlaying());
        }
    }
}
