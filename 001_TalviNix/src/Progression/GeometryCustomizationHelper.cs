/*
 * Applies a customization config to a character model. Each element id is resolved through
 * ProgressionManager, and its customizer builds geometry on every matching slot. Base-model
 * material slots or child objects covered by that slot are then swapped to the invisible material
 * or deactivated. A cached material array mirrors the base renderer; it is edited in place and
 * pushed back to the renderer at the end of a refresh. Awake runs InitialiseMaterials before
 * ClearLook so the cache and the created-object list exist before any RefreshLook, and every
 * refresh first destroys earlier geometry and restores all base slots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix.Progression
{
    /// <summary>Holds slot references to all customizations that can be applied, also holds geometry slot referecnes to hide and which materials to hide</summary>
    public class GeometryCustomizationHelper : MonoBehaviour, IColorable
    {
        [Header("Material Management")]
        public Material baseMaterial;

        public Material invisibleMaterial;

        public Renderer modelBaseRenderer;

        public List<BaseModelMaterialSlot> baseMaterialHideSlots;

        public List<BaseModelGeoSlot> baseGeometryHideSlots;

        [Header("Model References")]
        public List<GeometryCustomizationSlot> geometrySlots;

        /// <summary>
        /// Holds the ids from the last refresh, the objects spawned by customizers (destroyed on
        /// each ClearLook), the cached base material array, and a map from slot type to the base
        /// material index that slot hides.
        /// </summary>
        int[] _cusElementsIds;
        List<GameObject> _createdObjects;
        Material[] _materials;
        Material _materialOverride;
        Dictionary<CustomizationSlotType, Int32> _baseMatToIdx;

        public Material MaterialOverride
        {
            // Falls back to baseMaterial until an override has been set.
            get => _materialOverride ?? baseMaterial;
            set
            {
                // Null assignments are ignored, leaving the previous override in place.
                if (value != null)
                {
                    _materialOverride = value;
                    if (_materials != null)
                    {
                        for (Int32 i = 0; i < _materials.Length; i++)
                        {
                            // Entries whose name contains the invisible material's name belong to
                            // hidden slots and stay hidden. The change reaches the base renderer
                            // only when the array is next pushed.
                            if (!_materials[i].name.Contains(invisibleMaterial.name))
                            {
                                _materials[i] = value;
                            }
                        }
                    }
                    for (Int32 i = 0; i < geometrySlots.Count; i++)
                    {
                        // Color slots show the override directly on their own renderer.
                        if (geometrySlots[i].slotType == CustomizationSlotType.COLORS ||
                            geometrySlots[i].slotType == CustomizationSlotType.BOSS_COLOR_2 ||
                            geometrySlots[i].slotType == CustomizationSlotType.BOSS_COLOR)
                        {
                            geometrySlots[i].slotTransform.GetComponent<Renderer>().material = MaterialOverride;
                        }
                    }
                }
            }
        }

        public Boolean KeepOverridenMaterial { get; set; }

        /// <summary> Intended for minions, forces materials into the minion look preserving triangles, colors and customization </summary>
        public void ApplySpecialColorScheme(AvatarColorScheme.Element scheme)
        {
            ApplySpecialColorScheme(scheme.material);
        }

        /// <summary> Intended for minions, forces materials of the model into the desired material </summary>
        public void ApplySpecialColorScheme(Material material)
        {
            Renderer[] arr;
            Renderer[] renderArr = base.GetComponentsInChildren<MeshRenderer>();
            arr = renderArr;
            for (Int32 i = 0; i < arr.Length; i++)
            {
                // Renderer.materials hands back an array copy, so the edited array must be
                // assigned back for the change to take effect.
                Material[] materialArr = arr[i].materials;
                for (Int32 j = 0; j < materialArr.Length; j++)
                {
                    materialArr[j] = material;
                }
                arr[i].materials = materialArr;
            }
            renderArr = base.GetComponentsInChildren<SkinnedMeshRenderer>();
            arr = renderArr;
            for (Int32 i = 0; i < arr.Length; i++)
            {
                Material[] materialArr = arr[i].materials;
                for (Int32 j = 0; j < materialArr.Length; j++)
                {
                    materialArr[j] = material;
                }
                arr[i].materials = materialArr;
            }
            renderArr = base.GetComponentsInChildren<LineRenderer>();
            arr = renderArr;
            for (Int32 i = 0; i < arr.Length; i++)
            {
                Material[] materialArr = arr[i].materials;
                for (Int32 j = 0; j < materialArr.Length; j++)
                {
                    materialArr[j] = material;
                }
                arr[i].materials = materialArr;
            }
        }

        public Color ColorableColor { get; set; }

        protected virtual void Awake()
        {
            // Falls back to the first renderer found under this object.
            if (modelBaseRenderer == null)
            {
                modelBaseRenderer = base.GetComponentInChildren<Renderer>();
            }
            InitialiseMaterials();
            ClearLook();
        }

        /// <summary> Look on config </summary>
        public void RefreshLook(CustomizationConfig config)
        {
            RefreshLook(config.elementIds);
        }

        /// <summary> Look on faction and avatar type </summary>
        public void RefreshLook(PlayerFaction faction, Int32 avatarType)
        {
            // When the stored config has no ids, the model is reset to its bare look and the
            // cached materials are pushed so earlier hiding is undone.
            _cusElementsIds = ProgressionManager.GetCurrentConfig(faction, avatarType).elementIds;
            if (_cusElementsIds == null)
            {
                ClearLook();
                SetAllBaseSlotsVisible();
                if (modelBaseRenderer)
                {
                    modelBaseRenderer.materials = _materials;
                }
                return;
            }
            RefreshLook(_cusElementsIds);
        }

        /// <summary> Refreshes the look using the given customization element ids </summary>
        public void RefreshLook(Int32[] cusElements)
        {
            // A null array leaves the current look untouched.
            if (cusElements == null)
            {
                return;
            }
            _cusElementsIds = cusElements;
            ClearLook();
            SetAllBaseSlotsVisible();
            for (Int32 i = 0; i < _cusElementsIds.Length; i++)
            {
                ProgressionManager.CustomizationElementData elementData = ProgressionManager.GetCustomizationElementData(_cusElementsIds[i]);
                if (elementData != null)
                {
                    // An element is applied to every geometry slot sharing its slot type, and
                    // Initialise gets that slot's index. For example, two slots of the same type
                    // mean two calls, and both sets of created objects are tracked.
                    for (Int32 j = 0; j < geometrySlots.Count; j++)
                    {
                        if (geometrySlots[j].slotType == elementData.element.geometrySlotType)
                        {
                            ICustomizer customizer = elementData.element.customizer;
                            if (customizer != null)
                            {
                                _createdObjects.AddRange(customizer.Initialise(this, j, elementData.element));
                                // Base parts are hidden only when a customizer actually ran on a
                                // slot that asks for hiding.
                                if (geometrySlots[j].requiresHiding)
                                {
                                    SetBaseSlotVisible(geometrySlots[j].slotType, false);
                                }
                            }
                        }
                    }
                }
            }
            // SetBaseSlotVisible only edited the cached array, so the array is written back here
            // in one assignment.
            if (modelBaseRenderer)
            {
                modelBaseRenderer.materials = _materials;
            }
        }

        public void HideAddedGeo(Boolean hide = true)
        {
            // Passing true deactivates every spawned object and false reactivates them; base slots
            // are not touched.
            for (Int32 i = 0; i < _createdObjects.Count; i++)
            {
                _createdObjects[i].SetActive(!hide);
            }
        }

        public void ClearLook()
        {
            if (_createdObjects != null)
            {
                for (Int32 i = 0; i < _createdObjects.Count; i++)
                {
                    Destroy(_createdObjects[i]);
                }
                _createdObjects.Clear();
            }
            else
            {
                _createdObjects = new List<GameObject>();
            }
            // Unless told to keep it, the override is reset to baseMaterial. Through the setter,
            // this also rewrites the visible cached entries.
            if (!KeepOverridenMaterial)
            {
                MaterialOverride = baseMaterial;
            }
        }

        protected void InitialiseMaterials()
        {
            // The map is created even without a renderer, so the visibility methods have a map to
            // read.
            _baseMatToIdx = new Dictionary<CustomizationSlotType, Int32>();
            if (modelBaseRenderer == null)
            {
                return;
            }
            for (Int32 matIdx = 0; matIdx < modelBaseRenderer.materials.Length; matIdx++)
            {
                // Each material takes the first hide slot whose text occurs in its name; for
                // example, "Helmet" matches "Helmet_Mat (Instance)". Dictionary.Add throws if two
                // materials match the same slot type.
                for (Int32 slotIdx = 0; slotIdx < baseMaterialHideSlots.Count; slotIdx++)
                {
                    if (modelBaseRenderer.materials[matIdx].name.Contains(baseMaterialHideSlots[slotIdx].materialContainsName))
                    {
                        _baseMatToIdx.Add(baseMaterialHideSlots[slotIdx].slotType, matIdx);
                        break;
                    }
                }
            }
            // Every base material is replaced by the current override, so the model starts
            // uniformly in one material.
            _materials = new Material[modelBaseRenderer.materials.Length];
            for (Int32 i = 0; i < modelBaseRenderer.materials.Length; i++)
            {
                _materials[i] = MaterialOverride;
            }
            modelBaseRenderer.materials = _materials;
        }

        public void SetBaseSlotVisible(CustomizationSlotType slotType, Boolean visible)
        {
            // Slot types without a mapped material skip the material step but still toggle the
            // matching geometry objects.
            if (_baseMatToIdx.ContainsKey(slotType))
            {
                _materials[_baseMatToIdx[slotType]] = visible ? MaterialOverride : invisibleMaterial;
            }
            for (Int32 i = 0; i < baseGeometryHideSlots.Count; i++)
            {
                if (baseGeometryHideSlots[i].slotType == slotType)
                {
                    baseGeometryHideSlots[i].objectToHide.SetActive(visible);
                }
            }
        }

        public void SetAllBaseSlotsVisible()
        {
            foreach (KeyValuePair<CustomizationSlotType, Int32> pair in _baseMatToIdx)
            {
                SetBaseSlotVisible(pair.Key, true);
            }
            // Every hide object is reactivated, including those whose slot type has no material
            // mapping.
            for (Int32 i = 0; i < baseGeometryHideSlots.Count; i++)
            {
                baseGeometryHideSlots[i].objectToHide.SetActive(true);
            }
        }
    }
}
