/*
 * Builds a tournament result for a match and carries it as a Bolt protocol token. The rules
 * constructor sets result to true only when the rules give a leaderboard id and iteration of 0 or
 * more, the current mode passes the rules' checks and at least one player qualifies. Each
 * qualifying player gets a score list built from the rules' stat names and a final score computed
 * by the rules. Read and Write move only the leaderboard numbers and each player's id and final
 * score across the network, in matching order.
 */
using System.Collections.Generic;
using System.Text;
using UdpKit;

namespace TalviNix.StatsAndAwards
{
    [System.Serializable]
    public class TournamentMatchDataToken : Bolt.IProtocolToken
    {
        public int              leaderboardId;
        public int              leaderboardIteration;
        public List<TPlayer>    playersData = new List<TPlayer>();

        TournamentRulesDataToken    _rules;

        /// <summary>
        /// Leaves playersData empty for Read to fill.
        /// </summary>
        public TournamentMatchDataToken()
        {
        }

        public TournamentMatchDataToken(TournamentRulesDataToken rules, ref PlayerStatsCollection gameplayStats, out bool result)
        {
            result = false;
            _rules = rules;
            leaderboardId = rules.leaderboardId;

            // leaderboardId is assigned before this check, so a rejected token still carries it.
            if (leaderboardId < 0)
            {
                return;
            }

            leaderboardIteration = rules.LeaderboardIteration;
            if(leaderboardIteration < 0)
            {
                return;
            }

            result = _IsModeValid();
            if (result == false)
            {
                return;
            }

            foreach(PlayerGameplayStats player in gameplayStats.playerStats)
            {
                // When the rules require a win, only players on the winning team are scored.
                if (rules.playersMustWin == false || player.Player.TeamId == gameplayStats.winningTeamId)
                {
                    if (_IsPlayerValid(player.Player))
                    {
                        TPlayer p = new TPlayer(player.Player);

                        // A stat value whose sum is negative is held back and added to the next
                        // value whose sum is positive, and zero-sum stats are dropped. For values
                        // 4 (sum -1), 10 (sum +1) and 7 (sum 0), ScoreValues becomes [14]. Values
                        // held after the last positive one are not added to any entry.
                        int subPositiveScore = 0;
                        foreach (string statName in rules.dataToSend)
                        {
                            int value;
                            int sum;
                            value = rules.GetGameplayStatValue(player.GetGameplayStat(statName), statName, out sum);
                            if(sum != 0)
                            {
                                if(sum > 0)
                                {
                                    p.ScoreValues.Add(value + subPositiveScore);
                                    subPositiveScore = 0;
                                }
                                else
                                {
                                    subPositiveScore += value;
                                }
                            }
                        }
                        // The rules compute finalScore from the collected values and decide
                        // whether the player is kept.
                        if(_rules.CheckPlayerTournamentScore(p, out p.finalScore))
                        {
                            playersData.Add(p);
                        }
                    }
                }
            }

            if (playersData.Count == 0)
            {
                result = false;
            }
        }

        /// <summary>
        /// Rejects the match when there is no match or mode, when online play is required but the
        /// mode is not online, or when a custom mode was requested. An empty mode filter accepts
        /// every mode; otherwise the selected mode's id must be listed.
        /// </summary>
        bool _IsModeValid()
        {
            if (GameManagers.Match == null || GameManagers.Match.Mode == null)
            {
                return false;
            }
            if (_rules.mustBeOnline && !GameManagers.ModeManager.IsOnlineMode())
            {
                return false;
            }
            if (GameManagers.ModeManager.RequestCustomMode)
            {
                return false;
            }

            return _rules.modeFilter.Count <= 0 || _rules.modeFilter.Contains(GameManagers.ModeManager.GetSelectedModeInfo().id);
        }

        /// <summary>
        /// Requires a non-bot player with a PlayFab id and a character known to the character
        /// manager. Bosses are checked against bossFilter, and heroes against vikingFilter and
        /// against rageFilter on the gadget id. An empty filter allows every value, and any other
        /// faction is rejected.
        /// </summary>
        bool _IsPlayerValid(IGameRoomPlayer player)
        {
            if(player.IsBot())
            {
                return false;
            }

            if(string.IsNullOrEmpty(player.Description.playFabId))
            {
                return false;
            }

            IPlayerCharacter playerCharacter = GameManagers.Characters.GetPlayerCharacter(player);
            if(playerCharacter == null)
            {
                return false;
            }

            List<int> filter;
            switch (player.Faction)
            {
                case PlayerFaction.BOSS:
                    {
                        filter = _rules.bossFilter;
                        break;
                    }

                case PlayerFaction.HERO:
                    {
                        filter = _rules.vikingFilter;
                        if (_rules.rageFilter.Count > 0 && _rules.rageFilter.Contains(playerCharacter.Description.gadgetId) == false)
                        {
                            return false;
                        }
                        break;
                    }

                default:
                    {
                        return false;
                    }
            }
            if (filter.Count > 0 && filter.Contains(playerCharacter.Description.avatarId) == false)
            {
                return false;
            }

            return true;
        }


        public void Read(UdpPacket packet)
        {
            leaderboardId = packet.ReadInt();
            leaderboardIteration = packet.ReadInt();
            int i, length;
            // The player count arrives as one byte, as Write sends it, and entries are appended to
            // whatever the list already holds.
            length = packet.ReadByte();
            for (i = 0; i < length; i++)
            {
                TPlayer c = new TPlayer();
                c.Read(packet);
                playersData.Add(c);
            }
        }
        public void Write(UdpPacket packet)
        {
            packet.WriteInt(leaderboardId);
            packet.WriteInt(leaderboardIteration);
            byte count = (byte)playersData.Count;
            packet.WriteByte(count);
            for (byte i = 0; i < count; i++)
            {
                playersData[i].Write(packet);
            }
        }

        [System.Serializable]
        public class TPlayer : Bolt.IProtocolToken
        {
            public string           playerFabId;
            public int              finalScore;
            /// <summary>
            /// Not part of the wire format, so it stays null on players filled by Read.
            /// </summary>
            public List<int>        ScoreValues { get; set; }
            
            public TPlayer()
            {
            }

            public TPlayer(IGameRoomPlayer gameRoomPlayer) : this()
            {
                ScoreValues = new List<int>();
                playerFabId = gameRoomPlayer.Description.playFabId;
            }

            public void Read(UdpPacket packet)
            {
                playerFabId = packet.ReadString(Encoding.ASCII);
                finalScore = packet.ReadInt();
            }

            public void Write(UdpPacket packet)
            {
                packet.WriteString(playerFabId, Encoding.ASCII);
                packet.WriteInt(finalScore);
            }
        }
    }
}
