/*
 * An asset that lists, for each player faction, the prefabs for the entity, its player controller,
 * its AI controller and its third-person controller, together with an asset manifest section.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using TalviNix.Assets;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "PlayerControllerConfiguration", menuName = "TalviNix/Config/Game/PlayerControllerConfiguration")]
    public class PlayerControllerConfiguration : ScriptableObject
    {
        public AssetManifestSection manifests;

        public List<Prefabs> players;

        [Serializable]
        public class Prefabs
        {
            public PlayerFaction faction;
            public GameObject entityPrefab;
            public GameObject controllerPrefab;
            public GameObject aiControllerPrefab;
            public GameObject thirdPersonControllerPrefab;
        }

    }
}
