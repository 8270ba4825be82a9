/*
 * Runs the blessing scene for one god, chosen by itemProvider. Start caches the god's favor level,
 * subscribes to favor changes and calls Activate. Activate fires the god Animator's "Bless"
 * trigger and builds the hero's simple geometry under characterGeoRoot. Events from that Animator
 * then move the hero with "Ascend" and "Descend". On "Bless" they play effects, preview dispatched
 * items and open the favor menu, whose back and confirm callbacks lead to GoBack and GoNext. A
 * favor change that moves the level runs _LevelUp, and _levelUpInProgress makes a concurrent
 * blessing preview wait until the level-up display ends.
 */
using TalviNix.Game;
using TalviNix.Inventory;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Progression
{
    public class GodBlessing : MonoBehaviour
    {
        #region Public Attributes
        public float waitForTeleport = 2f;
        public float waitForCutscene = 1f;
        public float waitforItems = 3f;

        [Header("Parameters")]
        public ItemProvider itemProvider;

        [Header("References")]
        public Animator anim;
        public ParticleSystem blessFx;
        public ParticleSystem teleportFx;
        public CustomizationPedestalViking pedestalViking;
        public Transform characterGeoRoot;
        public CampaignTravelPortal campaignTravel;
        public AudioSource blessSound;
        public Transform itemsSlot;

        [Header("Blessing Panel")]
        public RectTransform blessingsPanel;
        #endregion
        #region Private Attributes
        /// <summary>
        /// Receiver on the god Animator; its "FadeOut", "Ready" and "Bless" events drive
        /// OnAnimEvent.
        /// </summary>
        AnimatorEventReceiver _eventReceiver;
        /// <summary>
        /// Assigned only when RefreshCharacter builds new geometry; adopting existing geometry or
        /// the pedestal handler leaves it as it was.
        /// </summary>
        AnimatorEventReceiver _heroEventReceiver;
        BlessingsContainer _blessingsConfig;
        GodProgress _godProgress;
        GodFavorData _godsFavorConfig;
        GameObject _charGeo;
        Animator _heroAnimator;
        /// <summary>
        /// Level last seen for this god; _OnGodFavorChanged starts a level-up only when a
        /// recomputed level differs from it.
        /// </summary>
        int _currentLevel;
        GodInteractionContext _interactionContext;
        /// <summary>
        /// True while _LevelUp shows its level-up item; a non-level-up _RunInteraction waits for it
        /// to clear before placing items.
        /// </summary>
        bool _levelUpInProgress = false;
        #endregion
        #region Private Functions
        void Awake()
        {
            _godsFavorConfig = GameManagers.Progression.Gods.GetGodFavorConfig(itemProvider);
            _eventReceiver = anim.GetComponent<AnimatorEventReceiver>();
            // Subscribed in Awake so the handler is attached before Start fires the "Bless"
            // trigger.
            _eventReceiver.OnAnimatorEvent += OnAnimEvent;
            _blessingsConfig = ProgressionManager.GetValhallaBlessings(ProgressionManager.CurrentAvatarType, itemProvider);
            // The same provider is passed as an enum to the favor config lookup and cast to int
            // for the progress lookup.
            _godProgress = GameManagers.Progression.Gods.GetGodProgress((int)itemProvider);
            _levelUpInProgress = false;
        }

        void Start()
        {
            // Cached here so that only later favor changes are compared against it.
            _currentLevel = _godsFavorConfig.FindCurrentLevel(_godProgress.favor);
            GameManagers.Progression.Gods.OnGodFavorChanged += _OnGodFavorChanged;
            _interactionContext = GameManagers.Progression.Gods.GetContext(itemProvider);
            Activate();
            // Subscribed after Activate, so the geometry Activate builds is set directly by
            // RefreshCharacter, not through this handler.
            pedestalViking.OnReinstatiateGeometry += PedestalViking_OnReinstatiateGeometry;
        }

        /// <summary>
        /// Adopts geometry rebuilt by the pedestal so triggers and effect placement follow the new
        /// object; the old _charGeo is not destroyed here.
        /// </summary>
        private void PedestalViking_OnReinstatiateGeometry(GameObject obj)
        {
            _heroAnimator = obj.GetComponentInChildren<Animator>();
            _charGeo = obj;
        }

        private void OnDestroy()
        {
            pedestalViking.OnReinstatiateGeometry -= PedestalViking_OnReinstatiateGeometry;
            // Unsubscribes only while both managers are still present.
            if (GameManagers.Progression && GameManagers.Progression.Gods)
            {
                GameManagers.Progression.Gods.OnGodFavorChanged -= _OnGodFavorChanged;
            }
        }

        private void _OnGodFavorChanged(ItemProvider provider)
        {
            if (provider == itemProvider)
            {
                // Any change, up or down, counts: favor moving the god from level 2 to 3 sets
                // _currentLevel to 3 and _LevelUp shows level 3, while favor that stays within
                // level 2 does nothing.
                var newLevel = _godsFavorConfig.FindCurrentLevel(_godProgress.favor);
                if (newLevel != _currentLevel)
                {
                    _currentLevel = newLevel;
                    StartCoroutine(_LevelUp());
                }
            }
        }

        /// <summary>
        /// Passing geometry adopts it; passing null builds fresh simple geometry for the current
        /// avatar type and configuration. In both modes the previously held _charGeo is destroyed
        /// unless it is the adopted object itself.
        /// </summary>
        public void RefreshCharacter(GameObject existingGeo)
        {
            if (existingGeo)
            {
                // The identity check keeps the object being adopted alive when the same geometry
                // is passed twice.
                if(_charGeo != null 
                    && _charGeo != existingGeo)
                {
                    Destroy(_charGeo);
                }
                _heroAnimator = existingGeo.GetComponentInChildren<Animator>();
                _charGeo = existingGeo;
                return;
            }

            var vikingPedestalObj = GameManagers.Avatars.GetLobbyConfig(PlayerFaction.HERO, ProgressionManager.CurrentAvatarType).GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Simple, ProgressionManager.GetCurrentConfig(PlayerFaction.HERO, ProgressionManager.CurrentAvatarType));
            if (vikingPedestalObj)
            {
                if (_charGeo != null)
                {
                    Destroy(_charGeo);
                }
                _charGeo = Instantiate(vikingPedestalObj);
                // Parented and then zeroed, so the hero stands exactly at characterGeoRoot
                // whatever the prefab's own position.
                _charGeo.transform.SetParent(characterGeoRoot);
                _charGeo.transform.localPosition = Vector3.zero;
                _heroAnimator = _charGeo.GetComponentInChildren<Animator>();
                // Null when the geometry has no Animator; OnAnimEvent then skips the "Initialise"
                // forward.
                _heroEventReceiver = _heroAnimator ? _heroAnimator.GetComponentInChildren<AnimatorEventReceiver>() : null;
                var customizationHelper = _charGeo.GetComponentInChildren<GeometryCustomizationHelper>();
                if (customizationHelper)
                {
                    customizationHelper.RefreshLook(PlayerFaction.HERO, ProgressionManager.CurrentAvatarType);
                }
            }
            else
            {
                // On missing geometry the previous _charGeo, if any, stays in place.
                Debug.LogError(PlayerFaction.HERO.ToString() + ProgressionManager.CurrentAvatarType.ToString() + " has no simple geometry");
            }
        }
        /// <summary>
        /// Names are compared with case-sensitive ordinal equality; unknown names are ignored.
        /// </summary>
        void OnAnimEvent(string evName)
        {
            if (evName.Equals("FadeOut"))
            {
                if (_heroAnimator)
                {
                    _heroAnimator.SetTrigger("Ascend");
                }
                // Lifts the light-blinding that _TeleportBackRoutine sets.
                GodBlessingCamera.Instance.LightBlinded = false;
                // The null check avoids invoking a delegate with no subscribers, which would
                // throw.
                if (_heroEventReceiver && _heroEventReceiver.OnAnimatorEvent != null)
                {
                    _heroEventReceiver.OnAnimatorEvent("Initialise");
                }
            }
            else if (evName.Equals("Ready"))
            {
                if (_heroAnimator)
                {
                    _heroAnimator.SetTrigger("Descend");
                }
            }
            else if (evName.Equals("Bless"))
            {
                StartCoroutine(GiveBlessing());
            }
        }
        #endregion
        #region Public Functions
        /// <summary>
        /// Called from Start; the "Bless" animation later raises the events that drive OnAnimEvent.
        /// </summary>
        public void Activate()
        {
            anim.SetTrigger("Bless");
            RefreshCharacter(null);
        }
        /// <summary>
        /// Bound to the favor menu's onGoBack in GiveBlessing; hides the menu, then teleports the
        /// hero out.
        /// </summary>
        public void GoBack()
        {
            ReceiveGodFavorMenu.Hide();
            StartCoroutine(_TeleportBackRoutine());
        }
        /// <summary>
        /// Bound to the menu's onConfirm. With an interaction context, the context ends the
        /// interaction. Without one, this scene's pedestal becomes the shared
        /// CustomizationPedestalViking.Instance, its geometry is adopted, and the inventory opens
        /// filtered to this god.
        /// </summary>
        public void GoNext()
        {
            if (_interactionContext != null)
            {
                _interactionContext.EndGodInteraction();
            }
            else
            {
                CustomizationPedestalViking.Instance = pedestalViking;
                CustomizationPedestalViking.Instance.Activate(ProgressionManager.CurrentAvatarType);
                RefreshCharacter(CustomizationPedestalViking.Instance.ExistingGeometry);
                InventoryMenu.ShowContext(new[] { itemProvider });
            }
        }

        /// <summary>
        /// Reads the shared pedestal instance, so it relies on GoNext having set it.
        /// </summary>
        public void ExitCustomization()
        {
            RefreshCharacter(CustomizationPedestalViking.Instance.ExistingGeometry);
        }
        #endregion
        #region Coroutines
        IEnumerator GiveBlessing()
        {
            // Defers the rest by one frame.
            yield return null;

            if (blessFx)
            {
                // Uses the hero Animator's position, so it expects hero geometry with an Animator
                // whenever blessFx is assigned.
                blessFx.transform.position = _heroAnimator.transform.position;
                blessFx.gameObject.SetActive(true);
                blessFx.Play(true);
                blessSound.Play();
            }
            if (_interactionContext)
            {
                // Waits for the item preview to finish, including any wait on a running level-up,
                // before the menu appears.
                yield return StartCoroutine(_RunInteraction(_interactionContext, false));
            }

            ReceiveGodFavorMenu.Show(new GodFavorMenuParameters
            {
                god = itemProvider,
                context = _interactionContext,
            });
            // Callbacks are attached only if a menu instance exists after Show.
            if (ReceiveGodFavorMenu.Instance)
            {
                ReceiveGodFavorMenu.Instance.onGoBack += GoBack;
                ReceiveGodFavorMenu.Instance.onConfirm += GoNext;
            }
        }
        IEnumerator _LevelUp()
        {
            // Set before anything else so a blessing preview starting in the same frame already
            // waits.
            _levelUpInProgress = true;
            if (blessFx)
            {
                blessFx.transform.position = _heroAnimator.transform.position;
                blessFx.gameObject.SetActive(true);
                blessFx.Play(true);
                blessSound.Play();
            }
            // The menu panel is hidden during the level-up and shown again at the end.
            if (ReceiveGodFavorMenu.Instance)
            {
                ReceiveGodFavorMenu.Instance.SetPanelVisibility(false);
            }

            var levelUpObj = Instantiate(GameManagers.Progression.Gods.levelUpItem, itemsSlot);
            levelUpObj.transform.Defaults();
            var levelUpItem = levelUpObj.GetComponent<GodLevelUpItem>();
            if (levelUpItem)
            {
                levelUpItem.Show(itemProvider, _currentLevel, GameManagers.Progression.Gods.levelUpTime);
            }

            // The same levelUpTime is passed to the level-up item and used for this wait.
            yield return new WaitForSeconds(GameManagers.Progression.Gods.levelUpTime);

            // Cleared before the level-up context's items run, which is why that call passes true
            // and skips the wait.
            _levelUpInProgress = false;

            var levelUpContext = GameManagers.Progression.Gods.GetLevelUpContext(itemProvider);
            if (levelUpContext != null)
            {
                yield return StartCoroutine(_RunInteraction(levelUpContext, true));
            }

            if (ReceiveGodFavorMenu.Instance)
            {
                ReceiveGodFavorMenu.Instance.SetPanelVisibility(true);
            }
        }
        /// <summary>
        /// Dispatches the context's items and previews each in itemsSlot; with no context or no
        /// previewable item it ends without waiting.
        /// </summary>
        IEnumerator _RunInteraction(GodInteractionContext context, bool levelUpInteraction)
        {
            ItemPreview currentItem = null;
            var shownItems = new List<ItemPreview>();
            if (context != null)
            {
                // Dispatched before any wait, so a running level-up does not delay the dispatch
                // itself.
                var contextItems = context.DispatchItems();
                if (!levelUpInteraction)
                {
                    // Only blessing previews wait; the level-up preview runs after _LevelUp has
                    // cleared the flag.
                    yield return new WaitWhile(() =>
                    {
                        return _levelUpInProgress;
                    });
                    
                }
                // Every item is placed in the same slot.
                for (int i = 0; i < contextItems.Count; ++i)
                {
                    currentItem = GameManagers.Inventory.Preview.Get(contextItems[i].info);
                    // Items without a preview are skipped and do not count toward the wait.
                    if (currentItem != null)
                    {
                        currentItem.transform.SetParent(itemsSlot);
                        currentItem.transform.Defaults();
                        currentItem.Activate();
                        shownItems.Add(currentItem);
                    }
                }
            }
            // Every item previewed in this call is destroyed after waitforItems.
            if (shownItems.Count > 0)
            {
                yield return new WaitForSeconds(waitforItems);
                for (int i = 0; i < shownItems.Count; ++i)
                {
                    Destroy(shownItems[i].gameObject);
                }
            }
        }
        IEnumerator _TeleportBackRoutine()
        {
            if (_heroAnimator)
            {
                // The hero ascends first; the teleport effect plays waitForTeleport seconds later,
                // 2 s by default.
                _heroAnimator.SetTrigger("Ascend");
            }
            yield return new WaitForSeconds(waitForTeleport);
            // Playing the effect and hiding the geometry need both the effect and a hero Animator;
            // the blinding and travel below run either way.
            if (teleportFx && _heroAnimator)
            {
                teleportFx.transform.position = _heroAnimator.transform.position;
                teleportFx.gameObject.SetActive(true);
                teleportFx.Play(true);
                if (_charGeo)
                {
                    _charGeo.SetActive(false);
                }
            }

            GodBlessingCamera.Instance.LightBlinded = true;
            campaignTravel.ActivateTraveler(true);
        }
        #endregion
    }

}
