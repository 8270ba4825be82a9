/*
 * Exposes per-player score entries by count and index, the top-scoring player, and whether the
 * score data is ready.
 */
namespace TalviNix.StatsAndAwards
{
    public interface IScoreManager
    {
        int GetPlayerScoreDataCount(IGameRoomPlayer roomPlayer);
        IGameRoomPlayer GetTopScorePlayer();
        PlayerScoreData GetPlayerScoreData(IGameRoomPlayer roomPlayer, int idx);
        bool DataReady
        {
            get;
        }
    }
}
