/*
 * Runs the boss blessing scene. Start fires the scene animator's Bless trigger and builds the boss
 * model for the current avatar type. The animator's events, relayed by its AnimatorEventReceiver,
 * then drive the flow: Ready makes the boss greet, and Bless opens the customization inventory
 * with six god items. When the inventory closes, a teleport effect plays, the loading screen fades
 * in and the game switches to the menu state. _charGeo and _bossAnimator track whichever model is
 * currently shown.
 */
using System.Collections;
using System.Collections.Generic;
using TalviNix.Game;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix.Progression
{
    public class BossBlessing : MonoBehaviour
    {
        [Header("References")]
        public Animator anim;
        public ParticleSystem blessFx;
        public ParticleSystem teleportFx;
        public CustomizationPedestalBoss pedestalBoss;
        public Transform characterGeoRoot;
        public AudioSource blessSound;
        public Transform itemsSlot;

        [Header("Parameters")]
        public float waitForCutscene = 1.0f;

        [Header("Blessing Panel")]
        public RectTransform blessingsPanel;

        AnimatorEventReceiver _eventReceiver;
        AnimatorEventReceiver _heroEventReceiver;

        GameObject _charGeo;
        Animator _bossAnimator;

        List<int> _newElements;

        void Awake()
        {
            // Subscribing in Awake puts the handler in place before Start fires the trigger whose
            // animation raises these events.
            _eventReceiver = anim.GetComponent<AnimatorEventReceiver>();
            _eventReceiver.OnAnimatorEvent += OnAnimEvent;
        }

        void Start()
        {
            Activate();
        }

        /// <summary>
        /// Given a model, it becomes the shown character: the previous one is destroyed only if it
        /// is a different object, and the first Animator beneath the new one is cached. Given null,
        /// the boss pedestal builds geometry for the current avatar and the method reruns with that
        /// result, which takes the non-null branch only if the pedestal produced geometry.
        /// </summary>
        public void RefreshCharacter(GameObject existingGeo)
        {
            if (existingGeo)
            {
                if (_charGeo != null && _charGeo != existingGeo)
                {
                    Destroy(_charGeo);
                }
                _bossAnimator = existingGeo.GetComponentInChildren<Animator>();
                _charGeo = existingGeo;
            }
            else
            {
                pedestalBoss.InitialiseDisplayGeometry(ProgressionManager.CurrentAvatarType, false);
                RefreshCharacter(pedestalBoss.Geometry);
            }
        }

        void OnAnimEvent(string evName)
        {
            if (evName.Equals("FadeOut"))
            {
            }
            else if (evName.Equals("Ready"))
            {
                if (_bossAnimator)
                {
                    _bossAnimator.SetTrigger("Greet");
                }
            }
            else if (evName.Equals("Bless"))
            {
                StartCoroutine(GiveBlessing());
            }
        }

        public void Activate()
        {
            anim.SetTrigger("Bless");
            RefreshCharacter(null);
        }

        public void GoBack()
        {
            StartCoroutine(TeleportBackRoutine());
        }

        public void GoCustomization()
        {
            CustomizationPedestalBoss.Instance = pedestalBoss;
            CustomizationPedestalBoss.Instance.Activate(ProgressionManager.CurrentAvatarType, false);
            RefreshCharacter(CustomizationPedestalBoss.Instance.Geometry);
            InventoryMenu.ShowContext(new[]
            {
                ItemProvider.Freyja,
                ItemProvider.Hel,
                ItemProvider.Idun,
                ItemProvider.Loki,
                ItemProvider.Odin,
                ItemProvider.Thor
            });
        }

        public void ExitCustomization()
        {
            RefreshCharacter(CustomizationPedestalViking.Instance.ExistingGeometry);
        }

        IEnumerator GiveBlessing()
        {
            yield return null;
            yield return null;

            GoCustomization();

            // Blocks until the player closes the inventory; GoBack then starts the exit sequence.
            yield return new WaitUntil(()=> !InventoryMenu.IsOpen());
            GoBack();
        }

        IEnumerator TeleportBackRoutine()
        {
            CustomizationPedestalBoss.Instance.Deactivate();

            if (_newElements != null)
            {
                ProgressionManager.SaveProgressionData();
            }

            // The teleport effect is moved onto the boss model before the model is hidden, so the
            // effect plays where the boss stood.
            if (teleportFx && pedestalBoss.Geometry)
            {
                teleportFx.transform.position = pedestalBoss.Geometry.transform.position;
                teleportFx.gameObject.SetActive(true);
                teleportFx.Play(true);
                pedestalBoss.Geometry.SetActive(false);
            }

            // waitForCutscene sets both the pause after the teleport and the length of the
            // loading-screen fade.
            yield return new WaitForSeconds(waitForCutscene);

            FadeMenu<CampaignLoadingScreenMenu>.FadeIn(waitForCutscene,null,() =>
            {
                GameState<GameStateMenu>.Activate();
            });
        }
    }
}
