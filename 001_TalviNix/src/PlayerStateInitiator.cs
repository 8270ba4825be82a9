/*
 * Runs this initiator's actions the first time a named character's avatar reaches a configured
 * state. When the match enters PLAY, it looks up the character by name in the match mode's
 * character collection and subscribes to that avatar's state changes. The first change into the
 * target state runs the initiator and unsubscribes.
 */
namespace TalviNix
{
    using Gameplay;
    using UnityEngine;

    public class PlayerStateInitiator : ActionInitiator
    {
        public string characterName;
        public AvatarState.State state;

        private TalviNix.AvatarState _characterState;

        void Start()
        {
            GameManagers.Match.OnStateChanged += _OnMatchStateChanged;
        }

        void OnDestroy()
        {
            if (GameManagers.Match != null)
                GameManagers.Match.OnStateChanged -= _OnMatchStateChanged;
        }


        private void _OnMatchStateChanged(MatchManager.State state)
        {
            if (state == MatchManager.State.PLAY)
            {
                var characterCollection = GameManagers.Match.Mode.GetComponent<CharacterCollection>();

                if (characterCollection)
                {
                    var character = characterCollection.GetCharacter(characterName);

                    // If the collection, the character or its player entity is missing, nothing is
                    // subscribed and the initiator never runs.
                    if (character != null)
                    {
                        if (character.PlayerEntity != null)
                        {
                            _characterState = character.PlayerEntity.AvatarState;

                            _characterState.OnStateChanged += _OnAvatarStateChanged;
                        }
                    }
                }
            }
        }

        private void _OnAvatarStateChanged(AvatarState avatarState)
        {
            // Notifications from any avatar other than the one stored at PLAY are ignored.
            if (avatarState != _characterState)
                return;

            if (avatarState.CurrentState == state)
            {
                Run();
                _characterState.OnStateChanged -= _OnAvatarStateChanged;
            }
        }
    }
}
