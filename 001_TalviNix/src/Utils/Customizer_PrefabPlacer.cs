/*
 * A customization asset that instantiates an element's prefabs under a geometry slot and dresses
 * them up. ALTERNATE picks one prefab by how many earlier slots share the slot's type, so repeated
 * slots cycle through the list. SPAWN_ALL places every prefab in the slot, and other values defer
 * to the base customizer. Each instance is zeroed at the slot and may have its first child reset.
 * Its first renderer can get a scrolling texture effect and colour materials from the element's
 * item provider.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix.Utils
{
    [CreateAssetMenu(fileName = "Customizer_PrefabPlacer", menuName = "TalviNix/Config/Customization/Customizers/PrefabPlacer")]
    public class Customizer_PrefabPlacer : TalviNix.Progression.Customizer
    {
        /// <summary>
        /// Each flag turns on one step in SpawnThisHere: god colour materials, the texture offset
        /// effect, and first-child reset.
        /// </summary>
        public bool useGodColor = true;
        public bool useOffsetTexture = true;
        public bool useChildReset = true;

        public enum PrefabSpawnerBehaviour
        {
            ALTERNATE,
            SPAWN_ALL,
        }

        public PrefabSpawnerBehaviour spawnerBehaviour;

        [Header("Offset Texture Over Time Params")]
        public List<OffsetTextureOverTime.MaterialParam> materialParams;
        public Vector2 offsetSpeed;

        [Header("Colorable Parameters")]
        public ColorableMaterial[] colorableMaterial;
                
        public override GameObject[] Initialise(TalviNix.Progression.GeometryCustomizationHelper geoHelper, int slotIdx, TalviNix.Progression.CustomizationElement customizationElement)
        {
            switch (spawnerBehaviour)
            {
                case PrefabSpawnerBehaviour.ALTERNATE:
                    {
                        // Example: slots of types [Hand, Back, Hand, Hand] with slotIdx 3 and type
                        // Hand give 2 earlier Hand slots. With two prefabs, 2 % 2 = 0 picks the
                        // first prefab, so the three hands get prefabs 0, 1, 0.
                        var idx = GetElementOrder(geoHelper.geometrySlots, customizationElement.geometrySlotType, slotIdx);
                        // The modulo needs at least one prefab, because a count of zero divides by
                        // zero.
                        idx %= customizationElement.prefabs.Count;
                        return new[] { SpawnThisHere(customizationElement.prefabs[idx], geoHelper.geometrySlots[slotIdx].slotTransform, customizationElement) };
                    }
                case PrefabSpawnerBehaviour.SPAWN_ALL:
                    {
                        var spawned = new List<GameObject>();
                        for (var i = 0; i < customizationElement.prefabs.Count; i++)
                        {
                            spawned.Add(SpawnThisHere(customizationElement.prefabs[i], geoHelper.geometrySlots[slotIdx].slotTransform, customizationElement));
                        }
                        return spawned.ToArray();
                    }
                default:
                    return base.Initialise(geoHelper, slotIdx, customizationElement);
            }
        }

        private GameObject SpawnThisHere(GameObject prefab, Transform root, TalviNix.Progression.CustomizationElement customizationElement)
        {
            // The instance is parented to the slot and then moved to its origin with zero
            // rotation.
            var newHead = GameObject.Instantiate(prefab, root);
            newHead.transform.localPosition = Vector3.zero;
            newHead.transform.localRotation = Quaternion.Euler(Vector3.zero);

            // With useChildReset, the first child is moved onto the instance's world position and
            // rotation, dropping its own local offset.
            if (newHead.transform.childCount > 0 && useChildReset)
            {
                newHead.transform.GetChild(0).SetPositionAndRotation(newHead.transform.position, newHead.transform.rotation);
            }

            // Only the first renderer found in the hierarchy receives the effects; without one,
            // the instance is returned as placed.
            var rend = newHead.GetComponentInChildren<Renderer>();

            void _SpawnOffsetTexture()
            {
                var offsetOverTime = rend.gameObject.AddComponent<OffsetTextureOverTime>();
                offsetOverTime.affectedRenderer = rend;
                offsetOverTime.materialParams = materialParams;
                offsetOverTime.offsetSpeed = offsetSpeed;
                offsetOverTime.PlayFx(true);
            }

            if (rend)
            {
                if (useOffsetTexture)
                {
                    // Inside a match, the texture effect is added only in the INIT, RESYNC_INIT,
                    // PLAY or END states. With no match manager it is always added.
                    if (GameManagers.Match != null)
                    {
                        var state = GameManagers.Match.GetState();
                        if (state == MatchManager.State.INIT || state == MatchManager.State.RESYNC_INIT ||
                            state == MatchManager.State.PLAY || state == MatchManager.State.END)
                        {
                            _SpawnOffsetTexture();
                        }
                    }
                    else
                    {
                        _SpawnOffsetTexture();
                    }
                }

                if (useGodColor)
                {
                    var playerHelper = rend.gameObject.AddComponent<PlayerColorMaterialHelper>();

                    // A single colorable entry points the helper at this renderer and the
                    // configured materials before the colour is applied.
                    playerHelper.colorableRenderers = new ColorableRenderer[1];
                    playerHelper.colorableRenderers[0].coloredRenderer = rend;
                    playerHelper.colorableRenderers[0].colorableMaterials = colorableMaterial;

                    playerHelper.ColorSetup(GodColorHelper.GetGodColor(customizationElement.itemProvider));
                }
            }

            return newHead;
        }

        /// <summary>
        /// Counts slots of the given type before idx, which is the slot's zero-based position among
        /// slots of its type.
        /// </summary>
        private int GetElementOrder(List<TalviNix.Progression.GeometryCustomizationSlot> slots, TalviNix.Progression.CustomizationSlotType slotType, int idx)
        {
            int count = 0;

            for (int i = 0; i < idx; i++)
            {
                if (slots[i].slotType == slotType)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
