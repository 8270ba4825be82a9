namespace TalviNix.Inventory
{
    using TalviNix.Progression;

    // Logic class to handle that an avatar container must behave differently depending on the avatar
    public class AvatarItemTableContainer : DynamicItemTableContainer
    {
        public PlayerParameters avatar;

        /// <summary>
        /// Yields the table only while the current faction and avatar type match this avatar; the
        /// enabled flag is not checked.
        /// </summary>
        public override ItemDispatchTable GetTable()
        {
            if (ProgressionManager.CurrentFaction == avatar.Faction && ProgressionManager.CurrentAvatarType == avatar.avatarType)
            {
                return table;
            }
            return null;
        }
    }
}
