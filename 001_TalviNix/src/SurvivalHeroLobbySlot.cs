/*
 * Shows a player's hero in a survival lobby slot, adding this slot's extra customization elements
 * to the character's own before building the Simple hero geometry under geometryRoot, then
 * greeting, refreshing the look and tinting it with the player's colour.
 */
using TalviNix.Progression;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
    public class SurvivalHeroLobbySlot : LobbyHeroPlayerSlot
    {
        public CustomizationConfig extraItems;
        public override void DisplayAvatar (IGameRoomPlayer player)
        {
            if (player == null) return;

            if (GameManagers.Characters == null) return;

            IPlayerCharacter character = GameManagers.Characters.GetPlayerCharacter(player);

            if (character == null) return;

            if (_displayGeometry != null) Destroy(_displayGeometry);

            // This local shadows the field, so the field's elements are read through
            // this.extraItems; the merged list puts the character's ids first and the slot's
            // extras after them.
            CustomizationConfig extraItems = new CustomizationConfig();
            {
                var c = new System.Collections.Generic.List<int>();
                c.AddRange(character.Customization.elementIds);
                c.AddRange(this.extraItems.elementIds);
                extraItems.elementIds = c.ToArray();
            }

            _displayGeometry = Instantiate(character.LobbyConfiguration.GetGeometry((int)AvatarLobbyConfigurationHero.HeroGeometryType.Simple, extraItems), geometryRoot.position, geometryRoot.rotation, geometryRoot);

            var animator = _displayGeometry.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("Greet");
            }

            // The scale is reset to one so the instance does not inherit geometryRoot's scale.
            _displayGeometry.transform.localScale = Vector3.one;

            GeometryCustomizationHelper helper = _displayGeometry.GetComponent<GeometryCustomizationHelper>();
            if (helper != null)
            {
                helper.RefreshLook(extraItems);
            }

            if(_displayGeometry != null)
            {
                IColorable colorable = _displayGeometry.GetComponent<IColorable>();
                if(colorable != null)
                {
                    colorable.ColorableColor = player.Description.color;
                }
            }
        }

        /// <summary>
        /// Overridden as a no-op, so the back action does nothing in this slot.
        /// </summary>
        protected override void _OnActionBack() { }
    }
}
