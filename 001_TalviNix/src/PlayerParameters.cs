/*
 * Base parameter asset for a playable character, holding its item id, avatar type, images, hit
 * points and movement speeds. Faction and the localized name id are left to subclasses; the base
 * class returns NONE and an empty string.
 */
using TalviNix.CustomParameters;
using TalviNix.Progression;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    /// Player BaseClass parameters reference. This can hold common informations for controller, character references and etc..
    /// </summary>
    public class PlayerParameters : ModifiableParameterObject
    {
        /// <summary>
        /// PlayableCharactersConfig looks this id up in the inventory database to check that the
        /// user owns the character or gadget.
        /// </summary>
        [ReadOnly, Tooltip("This id is set by the BuildTool, when refreshing the inventory items")]
        public int itemInfoId;

        /// <summary>
        /// Passes Faction, so on the base class the selection is made under NONE.
        /// </summary>
        public virtual void Select()
        {
            ProgressionManager.SelectCharacter(Faction, avatarType, true);
        }

        public virtual PlayerFaction Faction
        {
            get
            {
                return PlayerFaction.NONE;
            }
        }

        public int avatarType;
        public Sprite portrait;
        public Sprite characterImage;
        public virtual string LocalizedNameId
        {
            get
            {
                return "";
            }
        }

        [Header("Life")]
        [FloatModifiableParam("HitPoints", 1, 1000000, 1, true)]
        public float hitPoints = 100;

        [Header("Speed")]
        public float moveSpeed = 10f;
        public float turnSpeed = 10f;
    }
}
