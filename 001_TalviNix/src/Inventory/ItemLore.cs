/*
 * A lore item that stores a generated count with its BSON data and can ask the inventory to save.
 */
namespace TalviNix.Inventory
{
    using Serialization;

    public class ItemLore :  Item
    {
		#region Serialization
		public const string c_generatedCount = "gC";

        public int GeneratedCount { get; set; }

        public override void Serialize(BSONObject bsonObject)
        {
            base.Serialize(bsonObject);
            // Zero is not written, so loading finds no field and GeneratedCount keeps its value,
            // which is 0 on a new object.
            if (GeneratedCount != 0)
            {
                bsonObject[c_generatedCount] = GeneratedCount;
            }
        }

        public override void Deserialize(BSONObject bsonObject)
        {
            // Mandatory values
            base.Deserialize(bsonObject);
            BSONValue bsonValue;
            if (bsonObject.TryGetValue(c_generatedCount, out bsonValue))
            {
                GeneratedCount = bsonValue.int32Value;
            }
        } //! Deserialize
		#endregion


		public void SavePersistentValue()
		{
			GameManagers.Inventory.Save();
		} //! SavePersistentValue
	} //! ItemLore
}
