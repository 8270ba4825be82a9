/*
 * A game mode item that keeps a set of cleared tip ids, saved as a BSON array, and selects its
 * game mode when used.
 */
namespace TalviNix.Inventory
{
	using System.Collections.Generic;
    using UnityEngine;
    using Serialization;

	public class ItemGameMode : Item
    {
        private static string _c_ItemCampaignClearedTips = "ct";

        /// <summary>
        /// Because this is a set, each tip id is held once and no order is kept.
        /// </summary>
        protected HashSet<int> _clearedHintsList = new HashSet<int>();

		#region Serialization
		public override void Serialize(BSONObject bsonObject)
		{
			base.Serialize(bsonObject);

            // Serialize the cleared tips array
            BSONArray hintsArray = new BSONArray();
            foreach (int hintId in _clearedHintsList)
            {
                hintsArray.Add(new BSONValue(hintId));
            }
            // An empty set still writes an empty array, so loading that data clears the tips.
            bsonObject[_c_ItemCampaignClearedTips] = hintsArray;
		}

		public override void Deserialize(BSONObject bsonObject)
		{
			base.Deserialize(bsonObject);

			// Custom values (stored only at PlayFab user's inventory CustomData)
			BSONValue bsonValue;
			if (bsonObject.TryGetValue(_c_ItemCampaignClearedTips, out bsonValue))
			{
                // The set is replaced only when the key exists; a value that is not an array
                // leaves the set empty.
                _clearedHintsList.Clear();
				var resourceArray = bsonValue as BSONArray;
				if (resourceArray != null)
				{
					// Reading in reverse order has no effect on a set.
					for (int i = resourceArray.Count - 1; i >= 0; i--)
					{
						_clearedHintsList.Add(resourceArray[i].int32Value);
					}
				}
			}
		} //! Deserialize
		#endregion

		/// <summary>
		/// When info is not a GameModeInfo, null is passed to SelectMode.
		/// </summary>
		public override void Use(Item targetItem = null)
        {
            // Select mode to start play mode
            GameManagers.ModeManager.SelectMode(this.info as GameModeInfo);
        }


        /// <summary>
        /// Duplicates are ignored, and nothing is saved here.
        /// </summary>
        public void AddClearedTip(int tipId)
        {
            if (_clearedHintsList.Contains(tipId))
            {
                return;
            }
            _clearedHintsList.Add(tipId);
        } //! AddClearedTip

		/// <summary>
		/// Removing an id that is not in the set does nothing.
		/// </summary>
		public void RemoveClearedTip(int tipId)
        {
            if (!_clearedHintsList.Contains(tipId))
            {
                return;
            }
            _clearedHintsList.Remove(tipId);
        } //! RemoveClearedTip

        public void RemoveAllClearedTips()
        {
            _clearedHintsList.Clear();
        } //! RemoveAllClearedTips

        public bool IsTipCleared(int tipId)
        {
            return _clearedHintsList.Contains(tipId);
        } //! IsTipCleared

        public int GetClearedHintsCount()
        {
            return _clearedHintsList.Count;
        } //! GetClearedHintsCount

    } //! ItemGameMode
}
