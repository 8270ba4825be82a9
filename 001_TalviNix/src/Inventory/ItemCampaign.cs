/*
 * A campaign item that tracks the current chapter index, a finished flag and the chosen playable
 * character, and starts the campaign's game mode when used. Setting CurrentChapter or Character
 * saves the inventory at once, and a chapter change is also reported to analytics. Both
 * Deserialize overloads write the backing fields directly, so loading sends no events and triggers
 * no saves. GetStatus classifies the index against the campaign's chapter count. Play fades to a
 * loading screen and then selects the character and the mode and creates the network game.
 */
namespace TalviNix.Inventory 
{
    using System;
    using UnityEngine;
    using TalviNix.Progression;
    using TalviNix.UI;
    using Serialization;
    using Utils; 

    public class ItemCampaign : Item
    {
        public enum Status
        {
            PLAY,
            REPLAY,
            FINISHED
        }

        private int _currentChapterIdx = 0;
        private bool _finished = false;
		private PlayableCharacterDescription _charDescription = new PlayableCharacterDescription();

		/// <summary>
		/// Assumes info is a CampaignInfo; otherwise campaignInfo is null and the range check
		/// throws. Assigning the current value does nothing, not even a save.
		/// </summary>
		public int CurrentChapter
        {
            get { return _currentChapterIdx; }
            set
            {
                if (_currentChapterIdx != value)
                {
                    _currentChapterIdx = value;
                    var campaignInfo = this.info as CampaignInfo;
                    // Indices 0 through chaptersCount inclusive are in progress: with
                    // chaptersCount 5, setting 5 sends a chapter event, while 6 or -1 marks the
                    // campaign finished and sends a completion event.
                    if (_currentChapterIdx < 0 || _currentChapterIdx > campaignInfo.chaptersCount)
                    {
                        // reseted or finished campaign
                        _finished = true;
                        GameManagers.Analytics.SendCampaignComplete(this.info.name);
                    }
                    else
                    {
                        GameManagers.Analytics.SendCampaignChapter(this.info.name, _currentChapterIdx);
                    }

                    GameManagers.Inventory.Save();
                }
            }
        }

        /// <summary>
        /// The setter always reselects the character and saves, even when the same description is
        /// assigned again.
        /// </summary>
        public PlayableCharacterDescription Character
        {
            get { return _charDescription; }
            set
            {
                _charDescription = value;

                _UpdateSelectedCharacter();

                // save
                GameManagers.Inventory.Save();
            }
        }

		public bool Finished { get { return _finished; } }

		/// <summary>
		/// These short keys are shared by the BSON form and the string-dictionary form of the data.
		/// </summary>
		private static string _c_ItemCampaignChapter = "cp";
		private static string _c_ItemCampaignCharacter = "cr";
		private static string _c_ItemCampaignFinished = "cf";

        /// <summary>
        /// Using the item just calls Play, which does nothing for a FINISHED campaign.
        /// </summary>
        public override void Use(Item targetItem = null)
        {
            Play();
        }

		#region Serialization
		// On server use
		public override void Serialize(BSONObject bsonObject)
		{
			base.Serialize(bsonObject);
			bsonObject[_c_ItemCampaignChapter] = CurrentChapter;
			bsonObject[_c_ItemCampaignCharacter] = _charDescription.Serialize();
			bsonObject[_c_ItemCampaignFinished] = _finished;
		}

		// On Server use
		public override void Deserialize(BSONObject bsonObject)
		{
            base.Deserialize(bsonObject);

            // Custom values (stored only at PlayFab user's inventory CustomData)
            BSONValue bsonValue;
            if (bsonObject.TryGetValue(_c_ItemCampaignChapter, out bsonValue))
			{
				// Assigns the field rather than CurrentChapter, so loading neither sends analytics
				// nor saves.
				_currentChapterIdx = bsonValue.int32Value;
			}
            if (bsonObject.TryGetValue(_c_ItemCampaignCharacter, out bsonValue))
            {
				_charDescription.Deserialize(bsonValue);
            }
            if (bsonObject.TryGetValue(_c_ItemCampaignFinished, out bsonValue))
			{
                _finished = bsonValue.boolValue;
			}
		}


		// WARNING: will only store the value that are neccessary to be stored
        // on PlayFab's DB
        public override void Serialize(System.Collections.Generic.Dictionary<string, string> customData)
		{
			base.Serialize(customData);
			customData[_c_ItemCampaignChapter] = CurrentChapter.ToString();
			customData[_c_ItemCampaignCharacter] = (string)_charDescription.Serialize();
			// bool.ToString gives "True" or "False", which Boolean.TryParse in Deserialize reads
			// back.
			customData[_c_ItemCampaignFinished] = _finished.ToString();
		}

		// WARNING: will only store the value that are neccessary to be stored
        // on PlayFab's DB
        public override void Deserialize(System.Collections.Generic.Dictionary<string, string> customData)
		{
			base.Deserialize(customData);
			string jsonValue;
			int parsedValue;
            // A chapter string that is not a number is ignored, and the current index is kept.
            if (customData.TryGetValue(_c_ItemCampaignChapter, out jsonValue) &&
                Int32.TryParse(jsonValue.ToString(), out parsedValue))
			{
                _currentChapterIdx = parsedValue;

			}
            bool boolValue;
            if (customData.TryGetValue(_c_ItemCampaignFinished, out jsonValue) &&
                Boolean.TryParse(jsonValue.ToString(), out boolValue))
            {
                _finished = boolValue;
            }
            
            if (customData.TryGetValue(_c_ItemCampaignCharacter, out jsonValue))
            {
                _charDescription.Deserialize(jsonValue);
            }
		} //! Deserialize


		#endregion

		/// <summary>
		/// Depends only on the chapter index, not on the Finished flag: an out-of-range index gives
		/// REPLAY when the campaign is replayable and FINISHED otherwise.
		/// </summary>
		public ItemCampaign.Status GetStatus()
        {
            var campaingInfo = this.info as CampaignInfo;
            if (_currentChapterIdx < 0 || _currentChapterIdx > campaingInfo.chaptersCount)
            {
                if (campaingInfo.replayable)
                {
                    return Status.REPLAY;
                }
                return Status.FINISHED;
            }
            return Status.PLAY;
        }

        public void Play()
        {
            // Only FINISHED stops here; a REPLAY campaign goes on to play with its index
            // unchanged.
            if (GetStatus() == Status.FINISHED)
                return;
			

			// Pepearing content BEFORE checking reconnection
			GameObject go = new GameObject();
			// The loading screen content is created on a new GameObject and handed to the video
			// manager before the fade starts.
			VideoManager.Instance.LoadingScreenContent = go.AddComponent<LoadingScreenContent>();

            // Make sure that a character is selected after reconnection
			FadeMenu<LoadingScreenMenu>.FadeIn(0.5f, null, ()=>
            {
                // Runs inside the fade callback, so selection, mode choice and game creation
                // happen when FadeIn invokes it, while the menus below close as soon as FadeIn
                // returns.
                _UpdateSelectedCharacter();

                // Select mode to start play mode
                GameManagers.ModeManager.SelectMode(this.info as GameModeInfo);

                // network start match (server or client)
                if (GameManagers.Room != null)
                {
                    // Without a room, the mode is selected but no game is created.
                    GameManagers.Room.CreateGame();
                }

                
            });
			MenuManager.CloseAllMenus(false);
        } //! Play

        /// <summary>
        /// Returns false and changes nothing for a campaign that is not replayable.
        /// </summary>
        public bool Reset()
        {
            if (!(this.info as CampaignInfo).replayable)
            {
                return false;
            }
            // Goes through the setters, so a chapter change sends analytics and saves, and the
            // character assignment saves again; the Finished flag is not touched.
            CurrentChapter = 0;
            // Faction NONE makes _UpdateSelectedCharacter skip selection until a character is
            // chosen.
            Character = new PlayableCharacterDescription() { faction = PlayerFaction.NONE, characterDescription = new CharacterDescription() };
            return true;
        } //! Reset

        private void _UpdateSelectedCharacter()
        {
            // Force character selection (uses last selected character)
            if (_charDescription != null && _charDescription.faction != PlayerFaction.NONE)
            {
                // Reselects the stored avatar so the campaign resumes with its last character;
                // characterDescription must be non-null whenever faction is not NONE.
                ProgressionManager.SelectCharacter(_charDescription.faction, _charDescription.characterDescription.avatarId, true);
            }
        }
    }     
}
