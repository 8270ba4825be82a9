/*
 * Asset describing one streamer gadget: a description and icon under Description, and a prefab
 * under Runtime.
 */
using UnityEngine;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "StreamerGadgetParams", menuName = "TalviNix/Config/Integration/StreamerGadgetParams")]
    public class StreamerGadgetParameters : ScriptableObject
    {
        [Header("Description")]
        public string description;
        public Sprite icon;

        [Header("Runtime")]
        public GameObject prefab;
    }
}
