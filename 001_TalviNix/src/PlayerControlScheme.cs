/*
 * Asset that lists, per player faction, the prefabs to create for a player. Spawn walks every
 * entry whose faction matches and instantiates each assigned controller, camera, HUD and FX
 * manager prefab, so several matching entries each spawn their own set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TalviNix
{
    [CreateAssetMenu(fileName = "PlayerControlSceheme", menuName = "TalviNix/Config/Misc/PlayerControlSchemes")]
    public class PlayerControlScheme : ScriptableObject
    {
        [System.Serializable]
        public class PlayerTypeObjects
        {
            public PlayerFaction type;
            public GameObject controller;
            public GameObject camera;
            public GameObject hud;
            public GameObject fxManager;
        }

        public PlayerTypeObjects[] playerObjects;

        public void Spawn(PlayerFaction playerType, int playerId)
        {
            foreach (var info in playerObjects)
            {
                if (info.type == playerType)
                {
                    if (info.controller)
                    {
                        var controller = GameObject.Instantiate(info.controller);
                        if (controller)
                        {
                            // SendMessage calls SetPlayerId on any component of the new controller
                            // that defines it. DontRequireReceiver avoids an error when no
                            // component has it.
                            controller.SendMessage("SetPlayerId", playerId, SendMessageOptions.DontRequireReceiver);
                        }
                    }

                    if (info.camera)
                    {
                        // The camera, HUD and FX manager instances are neither configured nor kept
                        // after they are created.
                        var camera = GameObject.Instantiate(info.camera);
                    }


                    if (info.hud)
                    {
                        var hud = GameObject.Instantiate(info.hud);
                    }

                    if (info.fxManager)
                    {
                        var fxManager = GameObject.Instantiate(info.fxManager);
                    }
                }
            }
        }
    }
}
