/*
 * Serializable data for faction avatars and character choices. PlayableCharacterDescription can
 * write its character description and faction to a four-element BSON array and read them back. It
 * can also write and read the character description alone as JSON through JsonUtility.
 */
using TalviNix.Serialization;
using UnityEngine;

namespace TalviNix
{
    [System.Serializable]
    public class FactionAvatar
    {
        public PlayerFaction faction;
        public int avatarId;
    }

    [System.Serializable]
    public class CharacterDescription
    {
        public int avatarId;
        public int gadgetId;
        public int abilityFlags;

        /// <summary>
        /// NonSerialized keeps previewOnly out of Unity serialization and JsonUtility output, and
        /// Serialize does not write it to BSON.
        /// </summary>
        [System.NonSerialized]
        public bool previewOnly;
    }

    [System.Serializable]
    public class PlayableCharacterDescription
    {
        public CharacterDescription characterDescription;
        public PlayerFaction         faction;
        public string                prettyName;

        public BSONValue Serialize()
        {
            // Creating a default description lets Serialize run when none has been set; the Add
            // order gives indexes 0 to 3, which Deserialize reads back.
            if (null == characterDescription) characterDescription = new CharacterDescription();
            var bson = new BSONArray();
            bson.Add(characterDescription.avatarId);
            bson.Add(characterDescription.gadgetId);
            bson.Add(characterDescription.abilityFlags);
            bson.Add((int)faction);
            return bson;
        }

        public bool Deserialize(BSONValue value)
        {
            // The description is reset first, so when the value is not a four-element array the
            // method returns false and leaves zeroed defaults. In that case faction keeps its
            // previous value.
            characterDescription = new CharacterDescription();
            var arr = value as BSONArray;
            if (null != arr && arr.Count == 4)
            {
                characterDescription.avatarId  = arr[0];
                characterDescription.gadgetId  = arr[1];
                characterDescription.abilityFlags = arr[2];
                faction = (PlayerFaction)arr[3].int32Value;
                return true;
            }

            return false;
        }
        
        public string SerializeJson()
        {
            if (null == characterDescription) characterDescription = new CharacterDescription();
            // Only the character description goes into the JSON; faction and prettyName do not.
            return JsonUtility.ToJson(characterDescription);
        }

        public bool Deserialize(string json)
        {
            // This always returns true and leaves faction and prettyName unchanged.
            characterDescription = JsonUtility.FromJson<CharacterDescription>(json);
            return true;
        }
    }
}
