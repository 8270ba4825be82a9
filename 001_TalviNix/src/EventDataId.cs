namespace TalviNix
{
    /// <summary>
    /// Ids of the state a match mode gives out through IEventParameters.GetEventData.
    /// </summary>
    public static class EventDataId
    {
        /// <summary>
        /// The life pool: lives the dead heroes may still spend (e_lifePoolCount in the modes).
        /// </summary>
        public const int PlayersLifeLimit = 1;
    }
}
