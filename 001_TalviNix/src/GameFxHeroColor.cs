/*
 * Effect that runs the base play, then tints its particle systems with the owning player's color.
 */
using UnityEngine;

namespace TalviNix {
    public class GameFxHeroColor : GameFx {

        public override bool PlayFx(GameFxManager.PlayFxData fxData) {

            if (!base.PlayFx(fxData)) {
                return false;
            }

            if (fxData != null) {

                Color col = Color.white;

                var targetId = fxData.owner;

                // An invalid owner keeps the color white. A valid owner with no player entity
                // makes the call return false, after the base effect has already started.
                if (targetId != EntityId.Invalid) {
                    // Change color
                    var playerEntity = PlayerEntity.GetPlayerEntity(targetId);

                    if (playerEntity) {
                        col = playerEntity.character.RoomPlayer.Description.color;
                    } else { // NO OWNER, DON'T PLAY FX
                        return false;
                    }
                }

                foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) {
                    var main = ps.main;
                    // Only the RGB part changes; each system keeps its own start alpha.
                    main.startColor = (ParticleSystem.MinMaxGradient)col.WithA(main.startColor.color.a);
                }
            }


            return true;
        }
    }
}
