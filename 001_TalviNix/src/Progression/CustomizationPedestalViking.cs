/*
 * Keeps a single hero model on a display pedestal, parented under rootGeometry so that turning the
 * root turns the model. InitialiseDisplayGeometry builds the model from the saved customization of
 * an avatar type and greets on a type change. PreviewDisplayGeometry rebuilds it from a candidate
 * element list only when the customizer reports that new geometry is needed, and otherwise just
 * reapplies the look. Other panels reach the pedestal through the static Instance. Focus and
 * UnFocus toggle IsInFocus, which also needs a model. Activate, Deactivate and Exit wrap
 * UnityEvents, and Deactivate drops the model unless persitentGeometry is set.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TalviNix.Progression
{
    public class CustomizationPedestalViking : MonoBehaviour, TalviNix.Utils.IPointerDragUser
    {
        /// <summary>
        /// Assigned in Awake, so the last pedestal to awake wins; CustomizationSelectionPanel
        /// drives the pedestal through this property.
        /// </summary>
        public static CustomizationPedestalViking Instance { get; set; }

        [Header("References")]
        public Transform rootGeometry;

        /// <summary>
        /// Optional; InitialiseDisplayGeometry shows it for any nonzero avatar type and hides it
        /// for type 0.
        /// </summary>
        public GameObject pedestalGeometry;
        public UnityEvent onActivate;
        public UnityEvent onDeactivate;
        public UnityEvent onFocus;
        public UnityEvent onUnFocus;
        public UnityEvent onExit;

        [Header("Parameters")]
        public float rotateSpeed = 150.0f;
        public float maxResetSpeed = 110.0f;

        /// <summary>
        /// When true, Deactivate keeps both the model and the displayed avatar type, so the next
        /// InitialiseDisplayGeometry for the same type reuses the model.
        /// </summary>
        public bool persitentGeometry = false;

        [Header("FeedbackFx")]
        public GameFx unlockFx;
        public GameFx applyFx;

        private GameObject _heroGeo = null;
        /// <summary>
        /// Customization helper of the current model, cached for previews and cleared whenever a
        /// preview rebuilds the model so that it is fetched again from the new one.
        /// </summary>
        private GeometryCustomizationHelper _helper = null;
        /// <summary>
        /// 0 means no avatar is displayed; compared with the requested type to decide rebuilds and
        /// greetings.
        /// </summary>
        private int _displayedAvatarType = 0;

        private float _refVel;
        private Quaternion _initRot;
        private bool _reinstatiateGeometry = false;

        private bool _rotRight = false;
        private bool _rotLeft = false;
        private bool _focused = false;

        /// <summary>
        /// Lets Cheer fire once per model built by InitialiseDisplayGeometry, which rearms it.
        /// </summary>
        private bool _cheerReady = true;

        /// <summary>
        /// Created lazily and passed by reference to Customizer.CheckReinstantiatePreviewGeo on
        /// every preview, so its contents carry over between calls.
        /// </summary>
        private System.Collections.Generic.HashSet<int> _reinstantiableElements;

        /// <summary>
        /// Raised with the new model after a preview rebuild; models built by
        /// InitialiseDisplayGeometry do not raise it.
        /// </summary>
        public event System.Action<GameObject> OnReinstatiateGeometry;

        private void Awake()
        {
            Instance = this;
            _initRot = rootGeometry.rotation;
        }

        private void Update()
        {
            // if focused, manual rotation around the axis
            if (IsInFocus)
            {
                if (!_rotLeft || !_rotRight)
                {
                    if (_rotLeft)
                    {
                        rootGeometry.rotation = Quaternion.RotateTowards(rootGeometry.rotation, Quaternion.LookRotation(rootGeometry.right, rootGeometry.up), rotateSpeed * Time.deltaTime);
                    }
                    else if (_rotRight)
                    {
                        rootGeometry.rotation = Quaternion.RotateTowards(rootGeometry.rotation, Quaternion.LookRotation(-rootGeometry.right, rootGeometry.up), rotateSpeed * Time.deltaTime);
                    }
                }
            }
        }

        public GameObject ExistingGeometry
        {
            get
            {
                return _heroGeo;
            }
        }

        public bool IsInFocus
        {
            get
            {
                // A pedestal that is focused while empty still reports false.
                return _focused && _heroGeo != null;
            }
        }

        public int DisplayedAvatarType
        {
            get
            {
                return _displayedAvatarType;
            }
        }

        /// <summary>
        /// Type 0 only hides the pedestal and resets the displayed type; the model itself stays.
        /// For any other type the model is rebuilt when the type changes or no model exists, and
        /// then its look is refreshed. Example: while type 2 is shown, a call with 2 keeps the
        /// model and only refreshes it, while a call with 3 rebuilds, greets and records 3.
        /// </summary>
        public void InitialiseDisplayGeometry(int avatarType)
        {
            // deactivate display.
            if( avatarType == 0 )
            {
                _displayedAvatarType = 0;

                if( pedestalGeometry)
                {
                    pedestalGeometry.SetActive(false);
                }

                return;
            }
            else
            {
                if(pedestalGeometry)
                {
                    pedestalGeometry.SetActive(true);
                }
            }

            if( _displayedAvatarType != avatarType || _heroGeo == null )
            {
                _cheerReady = true;
                ClearGeometry();

                // otherwise, get the type and instatiate the body appropriately
                AvatarLobbyConfigurationHero heroLobbyConfig = GameManagers.Avatars.GetLobbyConfig(PlayerFaction.HERO, avatarType) as AvatarLobbyConfigurationHero;

                // Not critical on this step to not break everything
                if (heroLobbyConfig == null)
                {
                    return;
                }

                // The model is built from the saved config of avatarType; RefreshLook below
                // applies the look for avatarType.
                _heroGeo = Instantiate(heroLobbyConfig.GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Simple, ProgressionManager.GetCurrentConfig(PlayerFaction.HERO, avatarType)));
                _heroGeo.transform.position = rootGeometry.transform.position;
                _heroGeo.transform.rotation = rootGeometry.transform.rotation;
                _heroGeo.transform.localScale = rootGeometry.transform.localScale;
                // The pose is copied first and worldPositionStays is true, so the model keeps the
                // root's world placement and follows any later rotation of the root.
                _heroGeo.transform.SetParent(rootGeometry, true);
            }

            // Assign skins
            GeometryCustomizationHelper gHelper = _heroGeo.GetComponent<GeometryCustomizationHelper>();

            if (gHelper != null)
            {
                gHelper.RefreshLook(PlayerFaction.HERO, avatarType);
            }

            // Checked after the build because the type is only recorded here; the greeting plays
            // on every type change but not on a refresh of the same type.
            if (_displayedAvatarType != avatarType)
            {
                Greet();
                _displayedAvatarType = avatarType;
            }
        }

        public void Greet()
        {
            if (_heroGeo)
            {
                Animator animator = _heroGeo.GetComponentInChildren<Animator>();

                if (animator != null)
                {
                    // Skips retriggering while layer 0 is already in the Greet state, so repeated
                    // calls do not queue another greeting.
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Greet"))
                    {
                        animator.SetTrigger("Greet");
                    }
                }
            }
        }

        public void Cheer()
        {
            if (!_cheerReady)
            {
                return;
            }

            // Cleared before the model check, so a call with no model or no animator still uses up
            // the single cheer.
            _cheerReady = false;

            if (_heroGeo)
            {
                Animator animator = _heroGeo.GetComponentInChildren<Animator>();

                if (animator != null)
                {
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Cheer"))
                    {
                        animator.SetTrigger("Cheer");
                    }
                }
            }
        }

        /// <summary>
        /// The effect is tinted only if it carries an IColorable, and it plays either way; Unlock
        /// follows the same steps with unlockFx.
        /// </summary>
        public void Apply(Color color)
        {
            if (applyFx != null)
            {
                TalviNix.Utils.IColorable col = applyFx.GetComponent<TalviNix.Utils.IColorable>();

                if (col != null)
                {
                    col.ColorableColor = color;
                }

                applyFx.PlayFx(null);
            }
        }

        public void Unlock(Color color)
        {
            if (unlockFx != null)
            {
                TalviNix.Utils.IColorable col = unlockFx.GetComponent<TalviNix.Utils.IColorable>();

                if (col != null)
                {
                    col.ColorableColor = color;
                }

                unlockFx.PlayFx(null);
            }
        }

        // Only affects geometry and color and material switch.
        public void PreviewDisplayGeometry(int avatarType, System.Collections.Generic.List<int> cusElements)
        {
            // With no model nothing is previewed, so InitialiseDisplayGeometry must run first.
            if (_heroGeo == null)
            {
                return;
            }

            // Check if reload necessary
            if(_reinstantiableElements == null)
            {
                _reinstantiableElements = new System.Collections.Generic.HashSet<int>();
            }

            // The customizer decides from the candidate elements and the stored set, which it may
            // update, whether new geometry is needed; if it is not, only the look is refreshed
            // below.
            if(Customizer.CheckReinstantiatePreviewGeo(cusElements, ref _reinstantiableElements))
            {
                // Destroy body
                ClearGeometry();

                // otherwise, get the type and preview the body appropriately
                AvatarLobbyConfigurationHero heroLobbyConfig = GameManagers.Avatars.GetLobbyConfig(PlayerFaction.HERO, avatarType) as AvatarLobbyConfigurationHero;

                // Not critical on this step to not break everything
                if (heroLobbyConfig == null)
                {
                    return;
                }

                // Built from a fresh config holding a copy of the candidate list, not from the
                // saved customization.
                _heroGeo = Instantiate(heroLobbyConfig.GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Simple, new CustomizationConfig {
                    elementIds = cusElements.ToArray()
                }));
                _heroGeo.transform.position = rootGeometry.transform.position;
                _heroGeo.transform.rotation = rootGeometry.transform.rotation;
                _heroGeo.transform.localScale = rootGeometry.transform.localScale;
                _heroGeo.transform.SetParent(rootGeometry, true);

                _helper = null;

                if (OnReinstatiateGeometry != null)
                {
                    OnReinstatiateGeometry(_heroGeo);
                }
            }

            if(_helper == null)
            {
                _helper = _heroGeo.GetComponent<GeometryCustomizationHelper>();
            }

            if (_helper != null)
            {
                _helper.RefreshLook(cusElements.ToArray());
            }
        }

        public void Focus()
        {
            // Always raises onFocus, even when already focused, while UnFocus raises onUnFocus
            // only on a real change.
            onFocus.Invoke();
            _focused = true;
        }

        public void UnFocus()
        {
            if (_focused)
            {
                onUnFocus.Invoke();
                _focused = false;
            }
        }

        public void Activate(int avatarType)
        {
            onActivate.Invoke();
            // The events fire before the model is built.
            InitialiseDisplayGeometry(avatarType);
        }

        public void ClearGeometry()
        {
            if (_heroGeo)
            {
                // Unity destroys the object at the end of the frame and the field keeps pointing
                // at it; callers that rebuild assign a new model right after.
                Destroy(_heroGeo);
            }
        }

        public void Deactivate()
        {
            onDeactivate.Invoke();

            if( !persitentGeometry )
            { 
                // Resetting the type to 0 makes the next InitialiseDisplayGeometry rebuild the
                // model and greet.
                _displayedAvatarType = 0;
                ClearGeometry();
            }
        }

        public void Exit()
        {
            Deactivate();
            onExit.Invoke();
        }

        public void SetDragInput(Vector2 drag)
        {
            // Turns the root, and with it the parented model, around its own up axis by the
            // horizontal drag in degrees, so a drag.x of 10 turns it by -10. Vertical drag is
            // ignored, and there is no focus check.
            rootGeometry.Rotate(Vector3.up * -drag.x);
        }
    }
}
