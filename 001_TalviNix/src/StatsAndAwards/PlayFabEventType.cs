namespace TalviNix.StatsAndAwards
{
    /// <summary>
    /// Steps of the tournament hand-off carried in PlayfabEvent.EventId: the host inquires a
    /// client, the client requests with its rules, the host returns the match data to upload.
    /// </summary>
    public enum PlayFabEventType
    {
        INQUIRE_TOURNAMENT,
        REQUEST_TOURNAMENT,
        UPLOAD_TOURNAMENT
    }
}
