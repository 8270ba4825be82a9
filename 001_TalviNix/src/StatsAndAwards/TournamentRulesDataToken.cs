/*
 * Holds a tournament's rule set, sends it across the network as a Bolt protocol token, and turns a
 * player's raw score list into one tournament score. Read and Write handle a fixed subset of
 * fields in the same order after a leading version byte, and only version 1 has a body. The flat
 * integer lists dataCondRaw and postOpRaw are unpacked on first use by CheckPlayerTournamentScore
 * into DataConditionsList and PostOperationsOrder. Every condition must hold for the player to
 * pass, and then a small accumulator program computes the score. GetGameplayStatValue separately
 * maps a named stat to an int through the dataToSend/dataToSendFormatType pairing, cached in
 * _statTypeTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text;
using Bolt;
using UdpKit;

namespace TalviNix.StatsAndAwards
{
    [Serializable]
    public class TournamentRulesDataToken : IProtocolToken
    {
        [Serializable]
        public struct PrizeData 
        {
            public int itemId;
            public int quantity;
        }

        [Serializable]
        public struct PrizeLevel 
        {
            public int firstPlace;
            public int lastPlace;
            public List<PrizeData> prizes;
        }

        [Serializable]
        public struct DataCondition 
        {
            public int lhs; // left hand side: score index
            public int condition; // Condition value
            public int rhs; // right hand side: score index or constant number, depending on the condition

            /// <summary>
            /// Score variants read rhs as a score index, while Number variants compare against rhs
            /// itself. Comparisons are strict, so GREATER_Number with rhs 10 rejects a score of
            /// exactly 10.
            /// </summary>
            public enum Condition
            { 
                GREATER_Score=0, LESS_Score=1, EQUALS_Score=2,
                GREATER_Number=3, LESS_Number=4, EQUALS_Number=5,
                
            }
        }

        [Serializable]
        public struct DataOperation 
        {
            public int op; // Operation value
            public int nr; // score index, memory slot or constant number, depending on the operation

            /// <summary>
            /// The _Score variants read nr as a score index when it is zero or more, and as a
            /// memory key when it is negative. The _Number variants use nr as a constant.
            /// SET_Memory stores the running total under key nr and restarts the total at 0.
            /// </summary>
            public enum Operation 
            {
                ADD_Score=0,  SUB_Score=1, MUL_Score=2, DIV_Score = 3,
                ADD_Number = 4, SUB_Number = 5, MUL_Number = 6, DIV_Number = 7,
                SET_Memory = 8,
            }
        }

        public const byte c_version = 1;

        /// <summary>
        /// Written as the leading version byte by Write and checked by
        /// IsSerializationVersionSupported; Read leaves it unchanged.
        /// </summary>
        public byte RulesVersionOverride { get; set; } = 1;
        public string tournamentName;
        public string tournamentDescription;
        public int scoreValueType;
        public int LeaderboardIteration { get; set; } = -1;
        public int leaderboardId = -1;
        public int TournamentResetDuration { get; set; }
        public bool playersMustWin = true;
        public bool mustBeOnline;
        public List<int> modeFilter = new();
        public List<int> bossFilter = new();
        public List<int> vikingFilter = new();
        public List<int> rageFilter = new();

        /// <summary>
        /// Parallel lists: the name at position i pairs with the format code at position i in
        /// GetGameplayStatValue, and entries past the end of the shorter list are ignored.
        /// </summary>
        public List<string> dataToSend = new ();
        public List<int> dataToSendFormatType = new ();
        /// <summary>
        /// Flat encodings: postOpRaw holds (op, nr) pairs and dataCondRaw holds (lhs, condition,
        /// rhs) triples, unpacked into the two properties below on the first
        /// CheckPlayerTournamentScore call.
        /// </summary>
        public List<int> postOpRaw = new ();
        public List<int> dataCondRaw = new ();
        /// <summary>
        /// Null until CheckPlayerTournamentScore fills them. Once non-null they are reused, so
        /// later edits to the raw lists take effect only if these are set back to null.
        /// </summary>
        public List<DataOperation> PostOperationsOrder { get; set; }
        public List<DataCondition> DataConditionsList { get; set; }

        public List<PrizeLevel> prizeData = new ();

        /// <summary>
        /// Name-to-format-code cache built on the first GetGameplayStatValue call, so dataToSend
        /// and its format list must be filled before that call.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, int> _statTypeTable;

        /// <summary>
        /// A null score list or an index outside 0..Count-1 gives false with value 0, so callers
        /// reject the player instead of throwing.
        /// </summary>
        private static bool TryGetScore(TournamentMatchDataToken.TPlayer player, int index, out int value)
        {
            var scores = player.ScoreValues;
            if (scores == null || index < 0 || index >= scores.Count())
            {
                value = 0;
                return false;
            }
            value = scores[index];
            return true;
        }

        /// <summary>
        /// Returns false on a zero divisor instead of throwing. A divisor of -1 is handled by
        /// negation because int.MinValue / -1 throws OverflowException, while
        /// unchecked(-int.MinValue) gives int.MinValue. Other divisions truncate toward zero, e.g.
        /// -7 / 2 gives -3.
        /// </summary>
        private static bool TryDivide(ref int value, int divisor)
        {
            if (divisor == 0)
                return false;
            value = divisor == -1 ? unchecked(-value) : value / divisor;
            return true;
        }



        /// <summary>
        /// Returns true with the computed score when the player meets every condition. On false,
        /// finalScore is -1 if the failure came before the operations ran, or the partial total if
        /// an operation failed.
        /// </summary>
        public bool CheckPlayerTournamentScore(TournamentMatchDataToken.TPlayer player, out int finalScore)
        {
            finalScore = -1;

            //initialize data cond operations
            if (DataConditionsList == null)
            {
                // A raw list whose length is not a multiple of 3 runs past the end on its last
                // triple, and this call then returns false.
                try
                {
                    DataConditionsList = new();
                    for (int i = 0; i < dataCondRaw.Count; i += 3)
                    {
                        DataCondition cond = new()
                        {
                            lhs = dataCondRaw[i + 0],
                            condition = dataCondRaw[i + 1],
                            rhs = dataCondRaw[i + 2],
                        };
                        DataConditionsList.Add(cond);
                    }
                }
                catch 
                {
                    return false;
                }
            }

            //initialize post operations
            if (PostOperationsOrder == null)
            {
                // Same unpacking with (op, nr) pairs; an odd length makes this call return false.
                try
                {
                    PostOperationsOrder = new();
                    for (int i = 0; i < postOpRaw.Count; i += 2)
                    {
                        DataOperation op = new()
                        {
                            op = postOpRaw[i + 0],
                            nr = postOpRaw[i + 1],
                        };
                        PostOperationsOrder.Add(op);
                    }
                }
                catch
                {
                    return false;
                }
            }


            //check data condition validity
            for (int i = 0; i < DataConditionsList.Count; i++)
            {
                // lhs must be a valid score index for every condition kind. A condition code
                // outside the enum matches no case and passes once lhs is valid.
                if (!TryGetScore(player, DataConditionsList[i].lhs, out int lhsValue))
                    return false;

                DataCondition.Condition cond = (DataCondition.Condition)DataConditionsList[i].condition;
                int rhsValue;
                switch (cond)
                {
                    case DataCondition.Condition.EQUALS_Score:
                        if (!TryGetScore(player, DataConditionsList[i].rhs, out rhsValue))
                            return false;
                        if (lhsValue != rhsValue)
                            return false;
                        break;
                    case DataCondition.Condition.LESS_Score:
                        if (!TryGetScore(player, DataConditionsList[i].rhs, out rhsValue))
                            return false;
                        if (lhsValue >= rhsValue)
                            return false;
                        break;
                    case DataCondition.Condition.GREATER_Score:
                        if (!TryGetScore(player, DataConditionsList[i].rhs, out rhsValue))
                            return false;
                        if (lhsValue <= rhsValue)
                            return false;
                        break;
                    // Number cases compare against rhs as a literal, e.g. EQUALS_Number with rhs 3
                    // needs score[lhs] == 3.
                    case DataCondition.Condition.EQUALS_Number:
                        rhsValue = DataConditionsList[i].rhs;
                        if (lhsValue != rhsValue)
                            return false;
                        break;
                    case DataCondition.Condition.LESS_Number:
                        rhsValue = DataConditionsList[i].rhs;
                        if (lhsValue >= rhsValue)
                            return false;
                        break;
                    case DataCondition.Condition.GREATER_Number:
                        rhsValue = DataConditionsList[i].rhs;
                        if (lhsValue <= rhsValue)
                            return false;
                        break;
                }
            }


            //do operations
            Dictionary<int,int> memory = new();
            // The total and memory are local to each call, so nothing carries over between
            // players. Example with pairs (0,0) (2,1) (8,-1) (0,2) (0,-1): the total becomes s0,
            // then s0*s1, which is stored under -1 before a reset to 0, then s2, then s2 plus
            // memory[-1], giving s0*s1 + s2.
            finalScore = 0;
            for (int i = 0; i < PostOperationsOrder.Count; i++)
            {
                //get score
                DataOperation op = PostOperationsOrder[i];
                // A missing key leaves memoryValue at 0. It is the operand only for a _Score op
                // with negative nr, so values stored under keys of zero or more are never read
                // back.
                memory.TryGetValue(op.nr, out int memoryValue);
                int operand = memoryValue;

                // Op codes outside the enum match no case and leave the total unchanged.
                switch ((DataOperation.Operation)op.op)
                {
                    case DataOperation.Operation.ADD_Score:
                        if (op.nr >= 0 && !TryGetScore(player, op.nr, out operand))
                            return false;
                        finalScore += operand;
                        break;
                    case DataOperation.Operation.SUB_Score:
                        if (op.nr >= 0 && !TryGetScore(player, op.nr, out operand))
                            return false;
                        finalScore -= operand;
                        break;
                    case DataOperation.Operation.MUL_Score:
                        if (op.nr >= 0 && !TryGetScore(player, op.nr, out operand))
                            return false;
                        finalScore *= operand;
                        break;
                    case DataOperation.Operation.DIV_Score:
                        if (op.nr >= 0 && !TryGetScore(player, op.nr, out operand))
                            return false;
                        // A zero operand, whether from a score or from an unset memory key, fails
                        // the whole evaluation.
                        if (!TryDivide(ref finalScore, operand))
                            return false;
                        break;
                    case DataOperation.Operation.ADD_Number:
                        finalScore += op.nr;
                        break;
                    case DataOperation.Operation.SUB_Number:
                        finalScore -= op.nr;
                        break;
                    case DataOperation.Operation.MUL_Number:
                        finalScore *= (op.nr);
                        break;
                    case DataOperation.Operation.DIV_Number:
                        if (!TryDivide(ref finalScore, op.nr))
                            return false;
                        break;
                    case DataOperation.Operation.SET_Memory:
                        memory[op.nr] = finalScore;
                        finalScore = 0;
                        break;
                }
            }
            return true;
        }


        /// <summary>
        /// GetGameplayStatValue casts the absolute value of a format code to this enum. What each
        /// member yields there depends on the stat's class as well as the member.
        /// </summary>
        public enum ScoreDisplayType
        {
            Score,
            Damage,
            Time,
            Health,
            Lives,
            Kills,
            Deaths,
            Gold,
            KD_Ratio,
            Kills_RatioPercent,
            Fire
        }

        /// <summary>
        /// Finds the format code for name, returns it through type with its sign kept, and reads a
        /// value chosen by the stat's runtime class and the code's absolute value. An unknown name
        /// gives 0 with type 0, a null stat gives 0 with type set, and a class and code pair with
        /// no case gives 1.
        /// </summary>
        public int GetGameplayStatValue(GameplayStat gameplayStat, string name, out int type)
        {
            type = 0;
            if (_statTypeTable == null) 
            {
                _statTypeTable = new Dictionary<string, int>();
                // Only indices present in both lists are used, and for a repeated name the first
                // code wins.
                for (int i = 0; i < dataToSend.Count && i < dataToSendFormatType.Count; i++)
                {
                    if (!_statTypeTable.ContainsKey(dataToSend[i]))
                    {
                        _statTypeTable[dataToSend[i]] = dataToSendFormatType[i];
                    }
                }
            }
            if (!_statTypeTable.TryGetValue(name, out type))
            {
                return 0;
            }

            var typeValue = Mathf.Abs(type);

            if (gameplayStat == null)
            {
                return 0;
            }
            else if (gameplayStat is DamageDealtStat dd)
            {
                switch ((ScoreDisplayType)typeValue)
                {
                    case ScoreDisplayType.Damage:
                        return (int)dd.totalDamage;
                    case ScoreDisplayType.Time:
                        // The accuracy times 100, truncated by the int cast, e.g. 0.756 gives 75.
                        return (int)(dd.GetHitAccuracy() * 100f);
                }
            } 
            else if (gameplayStat is DamageTakenStat dt)
            {
                switch ((ScoreDisplayType)typeValue)
                {
                    case ScoreDisplayType.Health:
                        return (int)dt.damageTaken;
                    case ScoreDisplayType.Lives: 
                        return dt.hitsTaken;
                }
            }           
            else if (gameplayStat is SpecialActionStats sa)
            {
                // Returned for any format code.
                return sa.triggerCount;
            }   
            else if (gameplayStat is SpecialCounterStats cs)
            {
                return (int)cs.amount;
            }
            else if (gameplayStat is MultikillStats mk)
            {
                switch ((ScoreDisplayType)typeValue)
                {
                    case ScoreDisplayType.Gold:
                        return mk.GetTotalMultikills();
                    case ScoreDisplayType.KD_Ratio:
                        return mk.GetHighestMultikill();
                }
            }
            else if (gameplayStat is ItemsUsageStats itemUsage)
            {
                // Here the format code is the key into itemsUsage, and an absent key returns 0.
                itemUsage.itemsUsage.TryGetValue(typeValue, out int ret);
                return ret;
            }
            // Reached for stat classes not listed above and for codes with no matching case.
            return 1;
        }

        /// <summary>
        /// Field order must mirror Write exactly. Lists are appended to, not cleared, so reading
        /// into a token that already holds data adds to it. A version byte other than 1 is consumed
        /// and the rest of the token is left as it was.
        /// </summary>
        public void Read(UdpPacket packet)
        {
            // Each list is a one-byte count followed by that many values, which caps a list at 255
            // entries.
            void readShortArray(List<int> list)
            {
                byte count = packet.ReadByte();
                for (byte i = 0; i < count; i++)
                {
                    list.Add(packet.ReadShort());
                }
            }

            void readUShortArray(List<int> list)
            {
                byte count = packet.ReadByte();
                for (byte i = 0; i < count; i++)
                {
                    list.Add(packet.ReadUShort());
                }
            }

            void readStringArray(List<string> list)
            {
                byte count = packet.ReadByte();
                for (byte i = 0; i < count; i++)
                {
                    list.Add(packet.ReadString(Encoding.ASCII));
                }
            }

            var version = packet.ReadByte();
            if (version == 1)
            {
                playersMustWin = packet.ReadBool();
                // Unsigned reads mean a value sent from -1, such as the default iteration or id,
                // comes back as 65535.
                LeaderboardIteration = packet.ReadUShort();
                leaderboardId = packet.ReadUShort();

                readUShortArray(modeFilter);
                readShortArray(bossFilter);
                readShortArray(vikingFilter);
                readShortArray(rageFilter);

                readStringArray(dataToSend);
                readShortArray(dataToSendFormatType);
                readShortArray(postOpRaw);
                readShortArray(dataCondRaw);
            }
        }

        /// <summary>
        /// Sends only the win flag, the two leaderboard numbers and the eight lists; the name,
        /// description, score type, reset duration, online flag and prizes are not written.
        /// </summary>
        public void Write(UdpPacket packet)
        {
            void writeUshortArray(List<int> list)
            {
                // The count is truncated to a byte, so a 300-entry list writes a count of 44 and
                // only its first 44 values.
                byte count = (byte)list.Count;
                packet.WriteByte(count);
                for (byte i = 0; i < count; i++)
                {
                    packet.WriteUShort((ushort)list[i]);
                }
            }

            void writeShortArray(List<int> list)
            {
                byte count = (byte)list.Count;
                packet.WriteByte(count);
                for (byte i = 0; i < count; i++)
                {
                    // Values outside the short range wrap, e.g. 40000 is written as -25536.
                    packet.WriteShort((short)list[i]);
                }
            }

            void writeStringArray(List<string> list)
            {
                byte count = (byte)list.Count;
                packet.WriteByte(count);
                for (byte i = 0; i < count; i++)
                {
                    packet.WriteString(list[i], Encoding.ASCII);
                }
            }

            // The version byte is written even for versions with no body, so Read on the other
            // side can consume it and stop.
            packet.WriteByte(RulesVersionOverride);
            var version = RulesVersionOverride;
            if (version == 1)
            {
                packet.WriteBool(playersMustWin);
                packet.WriteUShort((ushort)LeaderboardIteration);
                packet.WriteUShort((ushort)leaderboardId);

                writeUshortArray(modeFilter);
                writeShortArray(bossFilter);
                writeShortArray(vikingFilter);
                writeShortArray(rageFilter);

                writeStringArray(dataToSend);
                writeShortArray(dataToSendFormatType);
                writeShortArray(postOpRaw);
                writeShortArray(dataCondRaw);
            }
        }

        /// <summary>
        /// True only for version 1, the single layout Read and Write handle.
        /// </summary>
        public bool IsSerializationVersionSupported()
        {
            var version = RulesVersionOverride;
            switch (version)
            {
                case 1:
                    {
                        return true;
                    }
            }
            return false;
        }
    }
}
