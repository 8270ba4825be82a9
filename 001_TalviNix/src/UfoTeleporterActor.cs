/*
 * Runs a teleporter hazard over a set of pad triggers. After a delay, one random pad is enabled as
 * the origin and a random inactive pad is chosen as the destination. A player standing on a pad is
 * registered, and a coroutine keeps sending teleport requests every sendTeleportCommandEvery
 * seconds until they step off or a teleport succeeds. A successful callback drops every waiting
 * player, disables the origin, raises a control event with both indices and schedules the next
 * pad. Control events are forwarded to UfoTeleporterGeometry for the pad visuals; _config must be
 * loaded in Start before Activate runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TalviNix.Assets;

namespace TalviNix
{
    public class UfoTeleporterActor : Actor
    {
        #region Protected Variables
        protected const int e_activatePad = 10;
        protected const int e_playerTeleported = 11;
        #endregion

        #region Private Variables

        /// <summary>
        /// Players on the active pad, mapped to the time of their last attempt. A player's presence
        /// as a key is what keeps their TimedTeleport coroutine alive.
        /// </summary>
        private Dictionary<AvatarState, float> _teleportPlayers = new Dictionary<AvatarState, float>();

        private UfoTeleporterParameters _config;
        private UfoTeleporterGeometry _teleporterGeometry;

        /// <summary>
        /// Set by ActivatePadAfter and read by AttemptTeleport and TeleportCallback; the
        /// destination index refers to a pad that stays inactive.
        /// </summary>
        private int _originPadIndex;
        private int _destinationPadIndex;
        #endregion

        #region Public Variables

        [Header("UFO Teleporter")]
        public DataAssetReference parameters;

        [Space]
        public LayerMask padTriggersMask;
        public TriggerRelay[] padTriggers;

        [Space]
        [Range(0f, 0.5f)]
        public float sendTeleportCommandEvery = .1f;

        #endregion

        #region MonoBehaviour Methods

        protected override void Start()
        {
            base.Start();
            // The hazard parameters are looked up by this asset's name in the match mode's hazard
            // table.
            _config = (UfoTeleporterParameters)MatchMode.Parameters.GetHazard(parameters.name);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            foreach (var padTrigger in padTriggers)
            {
                padTrigger.OnTriggerEnterCallback += OnPadTriggerEnter;
                padTrigger.OnTriggerExitCallback += OnPadTriggerExit;
                // Every pad starts disabled, so no pad can fire until ActivatePadAfter turns one
                // on.
                padTrigger.gameObject.SetActive(false);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            foreach (var padTrigger in padTriggers)
            {
                padTrigger.OnTriggerEnterCallback -= OnPadTriggerEnter;
                padTrigger.OnTriggerExitCallback -= OnPadTriggerExit;
                // Emptying the waiting players makes their TimedTeleport coroutines exit at their
                // next check.
                _teleportPlayers.Clear();
            }
        }

        protected override void OnGeometryAcquired(ActorGeometry geometry)
        {
            base.OnGeometryAcquired(geometry);
            _teleporterGeometry = (UfoTeleporterGeometry)geometry;
        }

        protected override void OnMatchStateChange(MatchManager.State state)
        {
            base.OnMatchStateChange(state);

            if (state == MatchManager.State.PLAY)
                Activate();
        }

        #endregion

        #region Public Methods
        public override void Activate(PlayerEntity activatingPlayer = null)
        {
            base.Activate(activatingPlayer);
            // The integer Random.Range excludes its upper bound, so any index from 0 to Length-1
            // can be picked.
            StartCoroutine(ActivatePadAfter(UnityEngine.Random.Range(0, padTriggers.Length), _config.activateDelay));
        }
        #endregion

        #region Private Methods

        private void OnPadTriggerEnter(Collider other)
        {
            if (PhysicsUtils.CheckColliderAgainstMask(other, padTriggersMask) &&
                PhysicsUtils.IsPlayerCollision(other, out PlayerCollision playerCollision))
            {
                // A second enter for an avatar that is already waiting is ignored, so each player
                // has at most one TimedTeleport coroutine.
                if (!_teleportPlayers.ContainsKey(playerCollision.owner))
                {
                    _teleportPlayers.Add(playerCollision.owner, 0f);
                    StartCoroutine(TimedTeleport(playerCollision.owner));
                }
            }
        }

        private void OnPadTriggerExit(Collider other)
        {
            if (PhysicsUtils.CheckColliderAgainstMask(other, padTriggersMask) &&
                PhysicsUtils.IsPlayerCollision(other, out PlayerCollision playerCollision))
            {
                // Removing the key ends that player's coroutine at its next check.
                if (_teleportPlayers.ContainsKey(playerCollision.owner))
                    _teleportPlayers.Remove(playerCollision.owner);
            }
        }

        private void AttemptTeleport(AvatarState player)
        {
            // The player may have stepped off between the coroutine's wait and this call.
            if (!_teleportPlayers.ContainsKey(player))
                return;

            // TimedTeleport keeps its own local timestamp, so this stored time does not drive the
            // request interval.
            _teleportPlayers[player] = Time.time;

            // Only HERO and BOSS factions receive a teleport request; any other faction is skipped
            // without a call.
            if (player.player.character.RoomPlayer.Faction == PlayerFaction.HERO)
            {
                ((HeroAvatarState)player).Teleport(padTriggers[_originPadIndex].transform.position,
                    padTriggers[_destinationPadIndex].transform.position, TeleportCallback);
            } else if (player.player.character.RoomPlayer.Faction == PlayerFaction.BOSS)
            {
                ((BossAvatarState)player).Teleport(padTriggers[_originPadIndex].transform.position,
                    padTriggers[_destinationPadIndex].transform.position, TeleportCallback);
            }
        }

        private void TeleportCallback(AvatarState player, bool success)
        {
            // Results for players who stepped off, or who were dropped by an earlier success, are
            // ignored.
            if (!_teleportPlayers.ContainsKey(player))
                return;

            if (success)
            {
                // Dropping every waiting player stops all of their coroutines, so an activation
                // yields one teleport.
                _teleportPlayers.Clear();
                padTriggers[_originPadIndex].gameObject.SetActive(false);

                IntArrayEventData eventData = new IntArrayEventData(2);
                eventData.Set(new int[] { _originPadIndex, _destinationPadIndex });
                _controlEventsChannel.TriggerEvent(e_playerTeleported, eventData);

                // A new random pad is drawn from all pads, so the same index can come up again.
                StartCoroutine(ActivatePadAfter(UnityEngine.Random.Range(0, padTriggers.Length), _config.activateDelay));
            }
        }

        private IEnumerator TimedTeleport(AvatarState player)
        {
            // The entry starts at 0, so the first wait ends at once unless Time.time is below
            // sendTeleportCommandEvery.
            float lastTeleportTime = _teleportPlayers[player];

            while (_teleportPlayers.ContainsKey(player))
            {
                // With the default 0.1, a player who stays on the pad gets a request about every
                // tenth of a second.
                yield return new WaitWhile(() => Time.time - lastTeleportTime < sendTeleportCommandEvery);

                // Rechecked because the player may have left during the wait.
                if (!_teleportPlayers.ContainsKey(player))
                    yield break;

                AttemptTeleport(player);
                lastTeleportTime = Time.time;
            }
        }

        private IEnumerator ActivatePadAfter(int padIndex, float delay)
        {
            yield return new WaitForSeconds(delay);

            padTriggers[padIndex].gameObject.SetActive(true);
            _controlEventsChannel.TriggerEvent(e_activatePad, new IntEventData(padIndex));

            _originPadIndex = padIndex;

            // Sized for all pads but one. For example, with 4 pads and pad 2 just enabled, the
            // loop fills {0, 1, 3}, and the destination is drawn from those.
            int[] inactivePads = new int[padTriggers.Length-1];
            int c = 0;
            for (int i = 0; i < padTriggers.Length; i++)
            {
                if (!padTriggers[i].gameObject.activeSelf)
                {
                    inactivePads[c] = i;
                    c++;
                }
            }

            _destinationPadIndex = inactivePads[UnityEngine.Random.Range(0, inactivePads.Length)];
        }

        /// <summary>
        /// Receives the events raised through _controlEventsChannel in this class and forwards them
        /// to the geometry.
        /// </summary>
        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);

            switch (eventId)
            {
                case e_activatePad:
                    _ActivatePad(((IntEventData)data).value);
                    break;

                case e_playerTeleported:
                    var intArrayEventData = (IntArrayEventData)data;
                    // Index 0 is the origin and index 1 the destination, matching the order packed
                    // in TeleportCallback.
                    _PlayerTeleported(intArrayEventData.values[0], intArrayEventData.values[1]);
                    break;
            }
        }

        private void _PlayerTeleported(int originPadIndex, int destinationPadIndex)
        {
            _teleporterGeometry.OnPlayerTeleported(originPadIndex, destinationPadIndex);
        }

        private void _ActivatePad(int padIndex)
        {
            _teleporterGeometry.OnActivatePad(padIndex);
        }
        #endregion
    }
}
