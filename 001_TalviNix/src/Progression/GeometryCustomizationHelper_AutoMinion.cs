using UnityEngine;

namespace TalviNix.Progression
{
    /// <summary>
    /// This script handles the minion geometry customization
    /// </summary>
    public class GeometryCustomizationHelper_AutoMinion : GeometryCustomizationHelper
    {
        /// <summary> The geometry owner that notifies when its geometry is attached </summary>
        public ActorGeometry actorGeometry;

        /// <summary> Gives priority to the actorGeometry reference and defaults to the one next to the GeometryCustomizationHelper/MonoBehavior </summary>
        protected override void Awake()
        {
            if (modelBaseRenderer == null)
            {
                modelBaseRenderer = GetComponentInChildren<Renderer>();
            }
            // The look is not cleared here; the attach handler does that.
            InitialiseMaterials();
            if (actorGeometry == null)
            {
                actorGeometry = GetComponent<ActorGeometry>();
            }
            if (actorGeometry != null)
            {
                actorGeometry.OnGeomteryAttached += _OnGeoAtt;
            }
        }

        /// <summary> When the geometry owner attaches the geometry, update look </summary>
        void _OnGeoAtt(EntityId ownerId)
        {
            // The look is always cleared first, so an invalid owner or a bot leaves the plain
            // model.
            ClearLook();
            if (ownerId == EntityId.Invalid)
            {
                return;
            }
            PlayerEntity playerEntity = PlayerEntity.GetPlayerEntity(ownerId);
            // Bots and unknown players keep the plain look.
            if (playerEntity == null || playerEntity.character.RoomPlayer.IsBot())
            {
                return;
            }
            RefreshLook(playerEntity.character.Customization);
        }

        void OnDestroy()
        {
            if (actorGeometry != null)
            {
                // Unsubscribes so the event does not call back into a destroyed component.
                actorGeometry.OnGeomteryAttached -= _OnGeoAtt;
            }
        }

        /// <summary>
        /// Applies an owner's look as if geometry had just attached.
        /// </summary>
        public void CustomizationOverride(EntityId ownerId)
        {
            _OnGeoAtt(ownerId);
        }
    }
}
