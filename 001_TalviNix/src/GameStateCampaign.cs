/*
 * Moves the campaign between locations: it loads a destination scene, holds it until activation is
 * allowed, then activates it behind a fading loading screen. On activation the start location
 * comes from ProgressionManager, and the fade-in's completion calls OnLoadingScreenUp, which
 * starts LoadRoomRoutine. That routine loads the scene mapped from _nextRealLocation, waits for
 * ActivateRoom to be true, and activates the scene with _OnSceneLoaded as callback, which ends the
 * trip and fades the screen out. GoToCampaignDestination starts later trips, and AbortTravel makes
 * the next scene completion run a caller's callback.
 */
using TalviNix.Assets;
using System;
using System.Collections;
using TalviNix.Progression;
using TalviNix.UI;
using UnityEngine;
using SceneManager = TalviNix.Assets.SceneManager;

namespace TalviNix
{
    /// <summary>
    /// In use when the campaign is activated
    /// </summary>
    public class GameStateCampaign : Game.GameState<GameStateCampaign>
    {
        [Header("Main Campaign Scenes")]
        public string heroProgressionScene;
        public string bossProgressionScene;
        public string bossgardScene;
        
        [Header("God Locations")]
        public string helScene;
        public string thorScene;
        public string lokiScene;
        public string odinScene;
        public string freyjaScene;
        public string idunScene;
        
        // Loading process
        protected TravelDestinations _nextRealLocation;
        /// <summary>
        /// Gates scene activation in LoadRoomRoutine and is reset to false after each wait, so
        /// every later load waits for ActivateRoom to be set true again; OnActivate sets it true,
        /// so the first load activates as soon as it is loaded.
        /// </summary>
        protected bool _activateRoom = false;
        /// <summary>
        /// True from GoToCampaignDestination until _OnSceneLoaded runs; while set, further travel
        /// requests are ignored.
        /// </summary>
        protected bool _traveling;
        /// <summary>
        /// Set by AbortTravel and consumed by the next _OnSceneLoaded.
        /// </summary>
        protected bool _aborting;
        protected Action _onPostAbortReady;

        public TravelDestinations NextDestination => _nextRealLocation;
        
        public bool IsTraveling => _traveling;

        public bool ActivateRoom
        {
            get { return _activateRoom; }
            set { _activateRoom = value; }
        }

        public override void OnActivate()
        {
            Game.GameStateManager.Instance.IsPaused = false;
            InputManager.Instance.ResetInputPlayers();
            InputManager.Instance.SinglePlayerCouch = true;
            _activateRoom = true;

            GameManagers.Progression.Gods.SetAccess(ItemProvider.Other, true);

            // starts loading from campaign chosen position
            if (ProgressionManager.CurrentLocation == TravelDestinations.JOTUNHEIM)
            {
                // Only Jotunheim, Valhalla and Bossgard start loading here; for any other current
                // location nothing loads until GoToCampaignDestination is called.
                _nextRealLocation = TravelDestinations.JOTUNHEIM;
                StartCoroutine(LoadingScreenMachine(true, false));
            }
            else if (ProgressionManager.CurrentLocation == TravelDestinations.VALHALLA)
            {
                // Entering Valhalla always switches the player to the hero faction.
                ProgressionManager.CurrentFaction = PlayerFaction.HERO;
                _nextRealLocation = TravelDestinations.VALHALLA;
                StartCoroutine(LoadingScreenMachine(true, false));

                GameManagers.Analytics.SendEnterValhalla();
            }
            else if (ProgressionManager.CurrentLocation == TravelDestinations.BOSSGARD)
            {
                _nextRealLocation = TravelDestinations.BOSSGARD;
                StartCoroutine(LoadingScreenMachine(true, false));
            }
        }

        /// <summary>
        /// Starts the scene load; reached from the fade-in completion callback, or directly from
        /// GoToCampaignDestination for destinations other than Jotunheim and Valhalla.
        /// </summary>
        public void OnLoadingScreenUp()
        {
            StartCoroutine(LoadRoomRoutine());
        }

        private IEnumerator LoadRoomRoutine()
        {
            // Load
            switch (_nextRealLocation)
            {
                // Each destination maps to one configured scene name, and the activation switch
                // below repeats the same mapping, so a new destination has to be added to both; a
                // destination with no case loads nothing and later activates nothing.
                case (TravelDestinations.VALHALLA):
                    SceneManager.Instance.LoadScene(heroProgressionScene, false, true);
                    break;
                case (TravelDestinations.JOTUNHEIM):
                    SceneManager.Instance.LoadScene(bossProgressionScene, false, true);
                    break;
                case (TravelDestinations.BOSSGARD):
                    SceneManager.Instance.LoadScene(bossgardScene, false, true);
                    break;
                case (TravelDestinations.HEL):
                    SceneManager.Instance.LoadScene(helScene, false, true);
                    break;
                case (TravelDestinations.THOR):
                    SceneManager.Instance.LoadScene(thorScene, false, true);
                    break;
                case (TravelDestinations.LOKI):
                    SceneManager.Instance.LoadScene(lokiScene, false, true);
                    break;
                case (TravelDestinations.FREYJA):
                    SceneManager.Instance.LoadScene(freyjaScene, false, true);
                    break;
                case (TravelDestinations.ODIN):
                    SceneManager.Instance.LoadScene(odinScene, false, true);
                    break;
                case (TravelDestinations.IDUN):
                    SceneManager.Instance.LoadScene(idunScene, false, true);
                    break;
            }

            // wait until activation is requested (via ActivateRoom)
            yield return new WaitUntil(() => _activateRoom == true);

            // Consumes the request so that the next trip waits for a fresh ActivateRoom = true.
            _activateRoom = false;
            
            // Try to activate new scene
            switch (_nextRealLocation)
            {
                case (TravelDestinations.VALHALLA):
                    // _OnSceneLoaded is the completion callback that ends the trip.
                    SceneManager.Instance.ActivateScene(heroProgressionScene, true, _OnSceneLoaded);
                    break;
                case (TravelDestinations.JOTUNHEIM):
                    SceneManager.Instance.ActivateScene(bossProgressionScene, true, _OnSceneLoaded);
                    break;
                case (TravelDestinations.BOSSGARD):
                    SceneManager.Instance.ActivateScene(bossgardScene, true, _OnSceneLoaded);
                    break;
                case (TravelDestinations.HEL):
                    SceneManager.Instance.ActivateScene(helScene, true, _OnSceneLoaded);
                    break;
                case (TravelDestinations.THOR):
                    SceneManager.Instance.ActivateScene(thorScene, true, _OnSceneLoaded);
                    break;
                case (TravelDestinations.LOKI):
                    SceneManager.Instance.ActivateScene(lokiScene, true, _OnSceneLoaded);
                    break;
                case (TravelDestinations.FREYJA):
                    SceneManager.Instance.ActivateScene(freyjaScene, true, _OnSceneLoaded);
                    break;
                case (TravelDestinations.ODIN):
                    SceneManager.Instance.ActivateScene(odinScene, true, _OnSceneLoaded);
                    break;
                case (TravelDestinations.IDUN):
                    SceneManager.Instance.ActivateScene(idunScene, true, _OnSceneLoaded);
                    break;
            }
        }

        /// <summary>
        /// Ignored while a trip is running. Jotunheim and Valhalla fade the loading screen in
        /// first, and the fade's completion starts the load; every other destination is recorded as
        /// the current location and starts loading at once, without a fade-in.
        /// </summary>
        public void GoToCampaignDestination(TravelDestinations travelDestination)
        {
            if (_traveling)
                return;

            Game.GameStateManager.Instance.IsPaused = false;
            _nextRealLocation = travelDestination;
            _traveling = true;
            Time.timeScale = 1f;

            if (travelDestination == TravelDestinations.JOTUNHEIM || travelDestination == TravelDestinations.VALHALLA)
            {
                StartCoroutine(LoadingScreenMachine(true, false));
            }
            else
            {
                // Only these direct trips update ProgressionManager's location in this method.
                ProgressionManager.SetCurrentLocation(_nextRealLocation);
                OnLoadingScreenUp();
            }
        }

        /// <summary>
        /// Does not stop loading: it flags the pending trip as aborted and stores OnReadyAgain,
        /// replacing any earlier callback, to be run when _OnSceneLoaded fires.
        /// </summary>
        public void AbortTravel(Action OnReadyAgain)
        {
            _aborting = true;
            _onPostAbortReady = null;
            _onPostAbortReady = OnReadyAgain;
        }

        /// <summary>
        /// Clears _traveling so new trips are accepted. On an aborted trip with a stored callback,
        /// it runs that callback and then continues with platform initialization and the fade-out.
        /// On an aborted trip without one, it returns early and the loading screen is left up.
        /// </summary>
        private void _OnSceneLoaded()
        {
            _traveling = false;

            if (_aborting)
            {
                _aborting = false;

                if (_onPostAbortReady != null)
                    _onPostAbortReady();
                else
                    return;
            }

            PlatformManager.Instance.Initialize();

            StartCoroutine(LoadingScreenMachine(false, false));
        }

        // Loading screen sub-process
        private IEnumerator LoadingScreenMachine(bool fadeIn, bool skipTransition)
        {
            // Alpha starts at the fade's starting value: 0 when fading in and 1 when fading out.
            FadeMenu<CampaignLoadingScreenMenu>.Show();
            FadeMenu<CampaignLoadingScreenMenu>.Instance.canvasGroup.alpha = fadeIn ? 0 : 1;

            // Waits one frame, then until this component is active and enabled, before starting
            // the fade.
            yield return null;
            yield return new WaitUntil(() => isActiveAndEnabled);

            // skipTransition reduces the fade duration to 0. Only the fade-in carries the
            // OnLoadingScreenUp callback, so a fade-out ends the cycle without loading anything.
            if (fadeIn)
                FadeMenu<CampaignLoadingScreenMenu>.FadeIn(skipTransition ? 0f : FadeMenu<CampaignLoadingScreenMenu>.Instance.fadeTime,
                    FadeMenu<CampaignLoadingScreenMenu>.Instance.fadeCurve, OnLoadingScreenUp);
            else
                FadeMenu<CampaignLoadingScreenMenu>.FadeOut(skipTransition ? 0f : FadeMenu<CampaignLoadingScreenMenu>.Instance.fadeTime,
                    FadeMenu<CampaignLoadingScreenMenu>.Instance.fadeCurve);
        }

        public override void OnDeactivate()
        {
            Destroy(gameObject);
        }
    }
}
