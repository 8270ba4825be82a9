/*
 * Declares BSON conversion three ways: reading from an object, building a new one, or writing into
 * a given one.
 */
namespace TalviNix.Serialization
{
    public interface IBSONSerializable
    {
        void Deserialize(BSONObject bsonObject);
        BSONObject Serialize();
        void Serialize(BSONObject bsonObject);
    }
}
