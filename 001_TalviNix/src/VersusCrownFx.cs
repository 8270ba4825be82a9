/*
 * Crown marker that floats above a player and shows only while that player holds the highest
 * positive score. PlayFx finds the owner's player entity, the match mode's score interface and the
 * avatar root bone, records the starting score and subscribes to score updates. Each update
 * decides again whether the crown shows, and Update keeps the effect at a fixed height above the
 * root bone. The subscription lasts until the object is destroyed, and IsAvailable always returns
 * false.
 */
using UnityEngine;

namespace TalviNix
{
    public class VersusCrownFx : MonoBehaviour, IGameFx, IPoolable
    {
        [Header("References")]
        public GameObject crownParent;

        [Header("Parameters")]
        public float extraHeight = 10f;
        /// <summary>
        /// Handed to the fx manager through AliveTimeOverride.
        /// </summary>
        public float aliveTime = 1000f;

        private Transform _rootBone;

        private IMatchWithPlayerScore _matchWithPlayerScore;
        private IGameRoomPlayer _player;
        private int _playerScore;

        public float AliveTimeOverride => aliveTime;

        public bool PlayFx(TalviNix.GameFxManager.PlayFxData data)
        {
            var playerEntity = PlayerEntity.GetPlayerEntity(data.owner);
            if (playerEntity == null)
            {
                return false;
            }

            _player = playerEntity.character.RoomPlayer;

            // The crown works only in match modes that implement IMatchWithPlayerScore; in any
            // other mode PlayFx returns false.
            _matchWithPlayerScore = GameManagers.Match.Mode as IMatchWithPlayerScore;
            if (_matchWithPlayerScore == null)
            {
                return false;
            }
            _playerScore = _matchWithPlayerScore.GetPlayerScore(_player);
            // Crown visibility is not set here; it is first decided on the next score update.
            _matchWithPlayerScore.OnPlayerScoreUpdated += _OnPlayerScoreUpdated;

            _rootBone = playerEntity.AvatarState.avatar.Geometry.rootBone;
            return true;
        }

        private void _OnPlayerScoreUpdated(IGameRoomPlayer player, int score)
        {
            // Updates for other players are still evaluated, because any score change can change
            // the highest score.
            if (player == _player)
            {
                _playerScore = score;
            }

            // Ties count: a player level with the top score also gets the crown. A top score of 0,
            // for example when every player has 0, shows no crown.
            if (_playerScore > 0 && _playerScore == _matchWithPlayerScore.GetHighestPlayerScore())
            {
                crownParent.gameObject.SetActive(true);
            }
            else
            {
                crownParent.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (_rootBone == null)
            {
                return;
            }

            // Only the height follows the bone; x and z stay where the object already is.
            transform.position = transform.position.WithY(_rootBone.position.y + extraHeight);
        }

        private void OnDestroy()
        {
            if (_matchWithPlayerScore != null)
            {
                _matchWithPlayerScore.OnPlayerScoreUpdated -= _OnPlayerScoreUpdated;
            }
        }

        public bool Command(TalviNix.GameFxManager.CommandFxData data)
        {
            return true;
        }

        public bool IsAvailable()
        {
            return false;
        }

        public bool StopFx(TalviNix.GameFxManager.StopFxData data)
        {
            return true;
        }
    }
}
