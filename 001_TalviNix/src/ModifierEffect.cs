/*
 * Base for the visible side of a modifier. Setup stores the owning stack and parameters, marks the
 * effect as running and calls Begin, which stamps the start time; after that, Update calls Run
 * every frame. End clears the running flag, destroys the object and unregisters it from the game
 * HUD when one exists. Subclasses override Begin, Run, Refresh and OnDataReceived.
 */
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Controls the working of a modifier via gameobject, particles and effect on UI.
    /// </summary>
    public class ModifierEffect : MonoBehaviour
    {
        protected ModifierStack _modifierStack;
        protected ModifierParameters _parameters;
        protected float _startTime;

        public virtual void Setup(ModifierStack modifierStack, ModifierParameters parameters)
        {
            _modifierStack = modifierStack;
            _parameters = parameters;
            // The flag is set before Begin, so a Begin override already sees the effect as
            // running.
            _running = true;
            Begin();
        }


        protected bool _running = false;

        protected virtual void Awake()
        {
        }


        protected virtual void Update()
        {
            if (_running)
            {
                Run();
            }
        }


        protected virtual void OnDestroy()
        {
        }


        /// <summary>
        /// Updates duration on this effect.
        /// </summary>
        public virtual void Refresh()
        {
            _startTime = Time.time;
        }


        protected virtual void Begin()
        {
            _startTime = Time.time;
        }


        protected virtual void Run()
        {

        }


        /// <summary>
        /// Manually terminates the effect.
        /// </summary>
        public virtual void End()
        {
            // The flag makes End act only once; a second call neither destroys nor unregisters
            // again.
            if (_running)
            {
                _running = false;
                Destroy(gameObject);

                var hud = UI.Menu<GameHUD>.Instance;
                if (hud)
                {
                    hud.Unregister(this);
                }
            }
        }



        public virtual void OnDataReceived(Modifier.CommandEventData data)
        {

        }
    }
}
