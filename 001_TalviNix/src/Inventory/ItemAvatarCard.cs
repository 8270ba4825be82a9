/*
 * An avatar card item that keeps a table of named integer stats for battle, versus and survival
 * play. The keys are the string constants below. The stats live in one dictionary. Set, Get and
 * Increase change it in memory only, and SavePersistentValue asks the inventory manager to save.
 * Both Serialize overloads write every non-zero entry after the base item's data. Both Deserialize
 * overloads read back only the listed keys through SetPersistentValue and leave keys that are
 * absent from the data unchanged.
 */
namespace TalviNix.Inventory
{
    using System;
	using UnityEngine;
	using Serialization;

	using TalviNix.Progression;
	using System.Collections.Generic;

	/// <summary>
	/// Each key constant names one stat both in _valuesTable and in the serialized data; if a
	/// string is changed, values saved under the old key are no longer read back.
	/// </summary>
	public class ItemAvatarCard : Item
	{
        #region Avatar stats
        // Battle vs monster, score
        public const string c_BvV_MatchesPlayed      = "mBvV";
        public const string c_BvV_Wins               = "wBvV";
        public const string c_BvV_MostDamageDealt    = "dmgBvV";
        public const string c_BvV_BossSlayer         = "slayerBvV";
        public const string c_BvV_Kills              = "killsBvV";
        public const string c_BvV_FirstStage         = "stageBvV";
        public const string c_BvV_RageRopePicks      = "ropeBvV";
        public const string c_BvV_RageShieldPicks    = "shieldBvV";
        public const string c_BvV_RagePoisonPicks    = "poisonBvV";
        public const string c_BvV_RageMightyBlowPicks= "blowBvV";
        public const string c_BvV_RageHealPicks      = "healBvV";
        public const string c_BvV_RageBerserkPicks   = "berserkBvV";

        // Versus, score
        public const string c_VvV_MatchesPlayed     = "mVvV";
        public const string c_VvV_Wins              = "wVvV";
        public const string c_VvV_MostDamageDealt   = "dmgVvV";
        public const string c_VvV_TotalKills         = "killsVvV";
        public const string c_VvV_TotalDeaths        = "deathsVvV";
        public const string c_VvV_RageRopePicks      = "ropeVvV";
        public const string c_VvV_RageShieldPicks    = "shieldVvV";
        public const string c_VvV_RagePoisonPicks    = "poisonVvV";
        public const string c_VvV_RageMightyBlowPicks= "blowVvV";
        public const string c_VvV_RageHealPicks      = "healVvV";
        public const string c_VvV_RageBerserkPicks   = "berserksVvV";

        // Survival
        public const string c_Survival_MatchesPlayed = "mSurv";
        public const string c_Survival_Wins = "wSurv";
        public const string c_Survival_LongestTime = "timeSurv";
        public const string c_Survival_MostGold = "goldSurv";
        public const string c_Survival_MostMinionsKilled = "killsSurv";

        /// <summary>
        /// Stats need no initial entries, because GetPersistentValue reads a key that is not in the
        /// table as 0.
        /// </summary>
        private Dictionary<string, int> _valuesTable = new Dictionary<string, int>();
		#endregion

        #region Serialization
		/// <summary>
		/// Runs base serialization first and then adds each non-zero stat as a top-level field
		/// beside the base fields, so a stat key that matched a base key would overwrite it.
		/// </summary>
		public override void Serialize(BSONObject bsonObject)
        {
            base.Serialize(bsonObject);

            foreach (var entry in _valuesTable)
            {
                // A zero stat is not written, so loading that data finds no field for it and the
                // value already in memory is left as it was.
                if (entry.Value != 0) // avoid 0 numbers (most data is 0 at DB creation)
                    bsonObject[entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// Gives the same output as the BSON overload, but as strings: a value of 42 is stored as
        /// "42".
        /// </summary>
        public override void Serialize(Dictionary<string, string> customData)
		{
            base.Serialize(customData);

            foreach (var entry in _valuesTable)
            {
                if (entry.Value != 0) // avoid 0 numbers (most data is 0 at DB creation)
                    customData[entry.Key] = entry.Value.ToString();
            }
        }

        /// <summary>
        /// Only the keys listed below are read; a key put into _valuesTable through
        /// SetPersistentValue under any other string is written by Serialize but not read back
        /// here.
        /// </summary>
        public override void Deserialize(Dictionary<string, string> customData)
		{ 
			// Mandatory values
			base.Deserialize(customData);

            // Battle vs monster 
            _GetFromDictionary(customData, c_BvV_MatchesPlayed);
            _GetFromDictionary(customData, c_BvV_Wins);
            _GetFromDictionary(customData, c_BvV_MostDamageDealt);
            _GetFromDictionary(customData, c_BvV_BossSlayer);
            _GetFromDictionary(customData, c_BvV_Kills);
            _GetFromDictionary(customData, c_BvV_FirstStage);

            _GetFromDictionary(customData, c_BvV_RageRopePicks);
            _GetFromDictionary(customData, c_BvV_RageShieldPicks);
            _GetFromDictionary(customData, c_BvV_RagePoisonPicks);
            _GetFromDictionary(customData, c_BvV_RageMightyBlowPicks);
            _GetFromDictionary(customData, c_BvV_RageHealPicks);
            _GetFromDictionary(customData, c_BvV_RageBerserkPicks);

            // Versus 
            _GetFromDictionary(customData, c_VvV_MatchesPlayed);
            _GetFromDictionary(customData, c_VvV_Wins);
            _GetFromDictionary(customData, c_VvV_MostDamageDealt);
            _GetFromDictionary(customData, c_VvV_TotalKills);
            _GetFromDictionary(customData, c_VvV_TotalDeaths);

            _GetFromDictionary(customData, c_VvV_RageRopePicks);
            _GetFromDictionary(customData, c_VvV_RageShieldPicks);
            _GetFromDictionary(customData, c_VvV_RagePoisonPicks);
            _GetFromDictionary(customData, c_VvV_RageMightyBlowPicks);
            _GetFromDictionary(customData, c_VvV_RageHealPicks);
            _GetFromDictionary(customData, c_VvV_RageBerserkPicks);

            // Survival 
            _GetFromDictionary(customData, c_Survival_MatchesPlayed);
            _GetFromDictionary(customData, c_Survival_Wins);
            _GetFromDictionary(customData, c_Survival_LongestTime);
            _GetFromDictionary(customData, c_Survival_MostGold);
            _GetFromDictionary(customData, c_Survival_MostMinionsKilled);

        } //! Deserialize

        /// <summary>
        /// Copies one stat into the table only when the key exists and its text parses as a 32-bit
        /// integer; text such as "12.5", "abc" or a number above 2147483647 fails TryParse, and the
        /// stat keeps its current value.
        /// </summary>
        private void _GetFromDictionary(Dictionary<string, string> customData, string key)
        {
			string jsonValue;
			int parsedValue;
            if (customData.TryGetValue(key, out jsonValue) && Int32.TryParse(jsonValue.ToString(), out parsedValue))
            {
                SetPersistentValue(key, parsedValue);
            }
        }

        /// <summary>
        /// Uses the same key list as the dictionary overload; the two lists must change together
        /// when a stat is added, or that stat loads from only one storage form.
        /// </summary>
        public override void Deserialize(BSONObject bsonObject)
        {
            // Mandatory values
            base.Deserialize(bsonObject);

            // Battle vs monster 
            _GetFromBson(bsonObject, c_BvV_MatchesPlayed);
            _GetFromBson(bsonObject, c_BvV_Wins);
            _GetFromBson(bsonObject, c_BvV_MostDamageDealt);
            _GetFromBson(bsonObject, c_BvV_BossSlayer);
            _GetFromBson(bsonObject, c_BvV_Kills);
            _GetFromBson(bsonObject, c_BvV_FirstStage);

            _GetFromBson(bsonObject, c_BvV_RageRopePicks);
            _GetFromBson(bsonObject, c_BvV_RageShieldPicks);
            _GetFromBson(bsonObject, c_BvV_RagePoisonPicks);
            _GetFromBson(bsonObject, c_BvV_RageMightyBlowPicks);
            _GetFromBson(bsonObject, c_BvV_RageHealPicks);
            _GetFromBson(bsonObject, c_BvV_RageBerserkPicks);

            // Versus 
            _GetFromBson(bsonObject, c_VvV_MatchesPlayed);
            _GetFromBson(bsonObject, c_VvV_Wins);
            _GetFromBson(bsonObject, c_VvV_MostDamageDealt);
            _GetFromBson(bsonObject, c_VvV_TotalKills);
            _GetFromBson(bsonObject, c_VvV_TotalDeaths);

            _GetFromBson(bsonObject, c_VvV_RageRopePicks);
            _GetFromBson(bsonObject, c_VvV_RageShieldPicks);
            _GetFromBson(bsonObject, c_VvV_RagePoisonPicks);
            _GetFromBson(bsonObject, c_VvV_RageMightyBlowPicks);
            _GetFromBson(bsonObject, c_VvV_RageHealPicks);
            _GetFromBson(bsonObject, c_VvV_RageBerserkPicks);

            // Survival 
            _GetFromBson(bsonObject, c_Survival_MatchesPlayed);
            _GetFromBson(bsonObject, c_Survival_Wins);
            _GetFromBson(bsonObject, c_Survival_LongestTime);
            _GetFromBson(bsonObject, c_Survival_MostGold);
            _GetFromBson(bsonObject, c_Survival_MostMinionsKilled);

        } //! Deserialize

        /// <summary>
        /// Stores the value read through int32Value; when the key is absent, the table is not
        /// touched.
        /// </summary>
        private void _GetFromBson(BSONObject bsonObject, string key)
        {
            BSONValue bsonValue;
            if (bsonObject.TryGetValue(key, out bsonValue))
            {
                int value = bsonValue.int32Value;
                SetPersistentValue(key, value);
            }
        }
		#endregion

		#region Data functions
		/// <summary>
		/// On a miss, TryGetValue already writes 0 into ret, so a key that was never set returns 0;
		/// on a hit, the indexer reads the same value a second time.
		/// </summary>
		public int GetPersistentValue(string key)
		{
			int ret = 0;
			if (_valuesTable.TryGetValue(key, out ret))
			{
				ret = _valuesTable[key];
			}
			return ret;
		} //! GetPersistentValue

		/// <summary>
		/// Inserts or overwrites in memory only; nothing is saved until SavePersistentValue or
		/// another inventory save runs.
		/// </summary>
		public void SetPersistentValue(string key, int value)
		{
			if (_valuesTable.ContainsKey(key))
			{
				_valuesTable[key] = value;
			}
			else
			{
				_valuesTable.Add(key, value);
			}
		} //! SetPersistentValue

		/// <summary>
		/// Reads, adds and writes back: with no entry for the key, prev is 0, so a call with
		/// increment 3 stores 3, and a second call with 2 stores 5.
		/// </summary>
		public void IncreasePersistentValue(string key, int increment)
		{
			// Get value
			int prev = GetPersistentValue(key);

			SetPersistentValue(key, prev + increment);
		} //! IncreasePersistentValue

		/// <summary>
		/// Call this after a batch of Set or Increase calls, because those only change memory.
		/// </summary>
		public void SavePersistentValue()
		{
			GameManagers.Inventory.Save();
		} //! SavePersistentValue
		#endregion

		/// <summary>
		/// Using an avatar card has no effect.
		/// </summary>
		public override void Use(Item targetItem)
        {
            
        }
    } //! ItemAvatarCard
}
