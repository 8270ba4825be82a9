/*
 * Runtime item instances that round-trip through BSON. DeserializeFactory maps a stored info id to
 * an ItemInfo from the inventory database and lets that info create the concrete item. Deserialize
 * then fills in the count and rebuilds child items the same way, recursively. Serialize writes the
 * id, count and any non-null children back out under the short keys below, while the flat string
 * dictionary form carries only the info id.
 */
namespace TalviNix.Inventory
{
	using System.Collections.Generic;
    using UnityEngine;
    using Serialization;
    
    //! Concrete items defined with this class
    public class Item : IBSONSerializable
    {
        // keys used to serialize data
        public static string c_ItemInfoId = "id";
        public static string c_ItemCount = "cnt";
        public static string c_ItemChildren = "chld";

        public IItemContainer container;
        public ItemInfo info = null;

        public Item[] children = null; //! used as a way to group items together, but cant be actually managed independently
        public int count = 0;

		public virtual void Use(Item targetItem = null) { }

        /// <summary>
        /// Adds without bounds checks and returns the new total; isNew is not used here and is left
        /// to overrides.
        /// </summary>
        public virtual int Add(int quantity, bool isNew)

        {
            count += quantity;
            return count;
        }

        /// <summary>
        /// Does not clamp: with count 3, Remove(5) leaves -2 and returns it.
        /// </summary>
        public virtual int Remove(int quantity)
        {
            count -= quantity;
            return count;
        }

		/// <summary>
		/// Only creates the instance; count and children are not applied, so callers follow up with
		/// Deserialize on the same object. Returns null when the id key is absent or unknown to the
		/// database.
		/// </summary>
		public static Item DeserializeFactory(BSONObject bsonObject)
		{
			BSONValue bsonValue;
			if (bsonObject.TryGetValue(c_ItemInfoId, out bsonValue))
			{
                int id = bsonValue.int32Value;
                ItemInfo info = GameManagers.Inventory.Database.GetItemInfo(id);
                if (info != null)
                {
                    return info.CreateItem();
                }
            }
            return null;
		}

        //! Use this to deserialize data that will go to server
        public virtual void Deserialize(BSONObject bsonObject)
        {
            BSONValue bsonValue;

            // Mandatory values
            if (bsonObject.TryGetValue(c_ItemCount, out bsonValue))
            {
                this.count = bsonValue.int32Value;
            }

            if (bsonObject.TryGetValue(c_ItemChildren, out bsonValue))
            {
                var childrenArray = bsonValue as BSONArray;
                if (childrenArray != null)
                {
                    // Sized to the BSON array, so an element that is not an object, or whose id
                    // does not resolve, leaves a null slot at its index.
                    children = new Item[childrenArray.Count];
                    for (var i = 0; i < childrenArray.Count; i++)
                    {
                        var childObject = childrenArray[i] as BSONObject;
                        if (childObject != null)
                        {
                            var child = DeserializeFactory(childObject);
                            if (child != null)
                            {
                                children[i] = child;
                                child.Deserialize(childObject);
                            }
                        }
                    }
                }
            }
        } //! Deserialize
        
        //! Use this to serialize data that will go to server
        public BSONObject Serialize()
		{
            var bsonObject = new BSONObject();
            Serialize(bsonObject);
            return bsonObject;
		}

        public virtual void Serialize(BSONObject bsonObject)
        {
            // Mandatory values
            bsonObject[c_ItemInfoId] = info.id;
            bsonObject[c_ItemCount]  = count;

            // A null or empty children array writes no key at all, which Deserialize treats as
            // leaving children untouched.
            if (children != null && children.Length > 0)
            {
                var childrenArray = new BSONArray();
                for (var i = 0; i < children.Length; i++)
                {
                    // A null slot left by Deserialize is skipped here, so unresolved children do
                    // not round-trip.
                    if (children[i] == null)
                    {
                        continue;
                    }
                    childrenArray.Add(children[i].Serialize());
                }
                bsonObject[c_ItemChildren] = childrenArray;
            }
        } //! Serialize

        public virtual void Serialize(Dictionary<string, string> customData)
        {
            customData[c_ItemInfoId] = info.id.ToString();
        }

        public virtual void Deserialize(Dictionary<string, string> jsonObject)
        {
        }
    } //! Item
}
