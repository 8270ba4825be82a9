/*
 * Links an Actor to its visible geometry and supplies height and position for camera tracking.
 * CreateAndAttachGeometry instantiates a prefab fetched from GameObjectsLibrary and assigns
 * TargetObject. Assigning a non-null target parents this object under the actor and enables it,
 * while assigning null moves it under the "Actors" scene folder if one exists. Start adds each
 * instance to a shared static list that GetActorGeometryById searches by actorId, and OnDestroy
 * removes it. Renderers are collected on first use and passed to the Fx manager for damage
 * flashes.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using TalviNix.Utils;

namespace TalviNix
{
    // This script handles the Unity specific implementations of the actor geometry logic
    public class ActorGeometry : MonoBehaviour, IGameCam
    {
        /// <summary>
        /// A value of -1 means no id, and GetActorGeometryById returns null for it without
        /// searching.
        /// </summary>
        public int actorId = -1;

        float IGameCam.Height => height;
        /// <summary>
        /// This reads _transform, which is cached in Awake, so it is only valid after Awake has
        /// run.
        /// </summary>
        Vector3 IGameCam.Position => _transform.position;

        [Header("Camera Tracking")]
        public bool camTrack = false;
        public float height = 5f;

        protected Transform _transform;
        public Action<EntityId> OnGeomteryAttached;

        /// <summary>
        /// Instances join this list in Start, not Awake, so a geometry is not found by id until its
        /// Start has run.
        /// </summary>
        private static List<ActorGeometry> _allActorGeometries = new List<ActorGeometry>();
        protected TransformsCollection _transCollection;
        /// <summary>
        /// Returns TransformsCollection component of this object.
        /// The first time accessed, if the component wasn't assigned, it tries to retrieve it with GetComponent.
        /// </summary>
        public TransformsCollection TransformsCollection
        {
            get
            {
                if (_transCollection == null)
                {
                    _transCollection = GetComponent<TransformsCollection>();
                }
                return _transCollection;
            }
        }

        protected Actor _targetObject;
        public virtual Actor TargetObject
        {
            get { return _targetObject; }
            set
            {
                _targetObject = value;

                if (_targetObject != null)
                {
                    transform.parent = _targetObject.transform;
                    transform.Defaults(true, true, true);
                    // The component is enabled only on attach; clearing the target leaves enabled
                    // as it was.
                    enabled = true;
                }
                else
                {
                    GameObject actorsFolder = SceneFolder.GetFolder("Actors");
                    if (actorsFolder)
                    {
                        transform.parent = actorsFolder.transform;
                    }
                }
            }
        }

        protected List<Renderer> _allRenderers;

        protected virtual List<Renderer> AllRenderers
        {
            get
            {
                // The list is built once, so renderers added to the hierarchy afterwards are not
                // included.
                if (_allRenderers == null)
                {
                    _allRenderers = new List<Renderer>();
                    _allRenderers.AddRange(GetComponentsInChildren<MeshRenderer>());
                    _allRenderers.AddRange(GetComponentsInChildren<SkinnedMeshRenderer>());
                }
                return _allRenderers;
            }
        }

        public static ActorGeometry CreateAndAttachGeometry(string geometryPrefab, Actor targetObject)
        {

            ActorGeometry newGeometry = Instantiate(GameObjectsLibrary.GetObject(geometryPrefab)).GetComponent<ActorGeometry>();
            newGeometry.TargetObject = targetObject;
            return newGeometry;
        }
        public static ActorGeometry GetActorGeometryById(int actorId)
        {
            if(actorId == -1)
                return null;
            for (int i = 0; i < _allActorGeometries.Count; i++)
            {
                // The scan is linear, and the first match is returned if two geometries share an
                // id.
                if (_allActorGeometries[i].actorId == actorId)
                    return _allActorGeometries[i];
            }
            return null;
        }


        protected virtual void Awake()
        {
            _transform = this.transform;
        }
        protected virtual void Start()
        {
            _allActorGeometries.Add(this);
            // The camera target is added only when camTrack is already set at Start and a
            // GameCamera instance exists.
            if (camTrack && GameCamera.instance)
                GameCamera.instance.AddTarget(this);
        }
        
        protected virtual void Update()
        {
        }
        protected virtual void OnDestroy()
        {
            _allActorGeometries.Remove(this);
        }
        public virtual void ActorSceneDataChanged(ActorEditor actorEditor)
        {

        }
        public virtual void OnDamageReceived()
        {
            // Without an Fx manager or an attached actor, the flash is skipped.
            if (GameManagers.Fx && TargetObject != null)
            {
                GameManagers.Fx.DamageFlashEffect(TargetObject.Id, AllRenderers);
            }
        }
    }
}
