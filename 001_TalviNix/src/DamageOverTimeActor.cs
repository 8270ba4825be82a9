/*
 * Switches a damage area on and off on a timed schedule, either looping forever or running once
 * when a boss triggers it. On the master, OnStartMaster copies damage, rate and the owner's team
 * onto every DamageTrigger under damageArea, then starts DotRoutine or goes straight to Paused.
 * Each SetState call toggles damageArea and broadcasts e_state. _OnControlEvent then passes the
 * new state through _OnSetState to DamageOverTimeGeometry, which plays the animations, effects and
 * sounds. A resync request re-broadcasts the state, but only while the hazard is Playing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class DamageOverTimeActor : Actor, IBossActivable
    {
        [Space(20)]
        public bool selfActivate = true; // defines if the hazard is always active or if the hazard is activate by the boss

        public float startDelay = 7f; // time before the first sequence

        public List<Sequence> dotSequence = new List<Sequence>();

        [Space]
        // the parameters file for this hazard
        public TalviNix.Assets.DataAssetReference parameters;

        [Space]
        public GameObject damageArea;

        /// <summary>
        /// These values are sent as plain ints in e_state events and cast back on receipt, so
        /// renumbering them changes what peers decode.
        /// </summary>
        public enum RunState { Paused = 6, Preparing = 7, Playing = 8, None = 9 };
        /// <summary>
        /// Starts at None, which no schedule sends, so the first state received always differs and
        /// reaches the geometry.
        /// </summary>
        protected RunState _currentState = RunState.None;
        private DamageOverTimeGeometry _dotGeometry;
        private HazardParameters _parameters;

        protected const int e_mapRim = 5;

        [System.Serializable]
        public class Sequence
        {
            public float pause;     // how much time to wait before the action
            public float prepare;   // how much time to wait before playing with the hazard
            public float play;      // how much time the hazard is playing before being stopped
        }

        #region Methods

        protected override void Awake()
        {
            base.Awake();

            // The area starts off, so no damage is dealt before the first Playing state.
            damageArea.SetActive(false);
        }

        public override void OnStartMaster()
        {
            base.OnStartMaster();
            // Without parameters the method logs and returns before the triggers are set up or any
            // routine starts, so the hazard stays idle.
            if (!string.IsNullOrEmpty(parameters.name))
            {
                _parameters = MatchMode.Parameters.GetHazard(parameters.name);
            }

            if (_parameters == null)
            {
                Debug.LogErrorFormat("Environment hazard parameters not initialized for {0}!", name);
                return;
            }

            // Team 0 is used when there is no owner or the owner entity cannot be found.
            int teamId = 0;
            if (ownerId != EntityId.Invalid)
            {
                PlayerEntity ownerPlayer = Entity.FindEntityObject<PlayerEntity>(ownerId);
                if (ownerPlayer != null)
                {
                    teamId = ownerPlayer.AvatarState.player.character.RoomPlayer.TeamId;
                }
            }

            // Apply character parameters to damage trigger
            DamageTrigger[] damageTriggers = damageArea.GetComponentsInChildren<DamageTrigger>();
            foreach (DamageTrigger damageTrigger in damageTriggers)
            {
                damageTrigger.damage = (int)_parameters.damage;
                damageTrigger.rate = _parameters.rate;
                damageTrigger.TeamId = teamId;
            }

            if (selfActivate)
                StartCoroutine(DotRoutine());
            else
                SetState(RunState.Paused);

            // Registered only on the master; OnDestroyActor unregisters on every peer.
            GameManagers.Events.RegisterCallback("ResReq", _OnResyncReq);
        }

        public override void OnStartFollower()
        {
            base.OnStartFollower();
        }

        protected override void OnDestroyActor()
        {
            base.OnDestroyActor();
            GameManagers.Events.UnregisterCallback("ResReq", _OnResyncReq);
        }

        private void _OnResyncReq(IEventData obj)
        {
            try
            {
                // Only Playing is re-sent; peers that missed a Paused or Preparing state are not
                // corrected here.
                if (_currentState == RunState.Playing)
                {
                    _controlEventsChannel.TriggerEvent(e_state, new IntEventData((int)_currentState));
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogFormat("DamageOverTimeActor exception" + ex);
            }
        }

        protected override void _OnControlEvent(int eventId, IEventData data)
        {
            base._OnControlEvent(eventId, data);

            switch (eventId)
            {
                case e_state:
                    _OnSetState((DamageOverTimeActor.RunState)((data as IntEventData).value));
                    break;
                case e_mapRim:
                    if (Geometry != null)   ((HazardGeometry)Geometry).ShowMapRim = (data as BoolEventData).value;
                    break;
            }
        }

        protected virtual void SetState(RunState newState)
        {
            // damageArea is toggled only where SetState runs, while the broadcast event updates
            // the geometry on each receiver.
            damageArea.SetActive(newState == DamageOverTimeActor.RunState.Playing);
            _controlEventsChannel.TriggerEvent(e_state, new IntEventData((int)newState));
        }

        /// <summary>
        /// Example: with startDelay 7 and one step {pause 2, prepare 1, play 3}, once the match is
        /// in PLAY it waits 7 s, then repeats: wait 2 s, Preparing for 1 s, Playing for 3 s, then
        /// Paused. Steps whose durations are zero are skipped.
        /// </summary>
        private IEnumerator DotRoutine()
        {
            while (GameManagers.Match.GetState() != MatchManager.State.PLAY)
            {
                yield return null;
            }

            yield return new WaitForSeconds(startDelay);

            // selfActivate is checked once per cycle, so clearing it ends the loop after the
            // current pass through the sequence.
            while (selfActivate)
            {
                // Match state is checked again only between cycles, not between the steps inside
                // one.
                while (GameManagers.Match.GetState() != MatchManager.State.PLAY)
                {
                    yield return null;
                }

                foreach (Sequence s in dotSequence)
                {
                    if (s.pause > 0)
                        yield return new WaitForSeconds(s.pause);

                    if (s.prepare > 0)
                    {
                        SetState(RunState.Preparing);
                        yield return new WaitForSeconds(s.prepare);
                    }

                    if (s.play > 0)
                    {
                        SetState(RunState.Playing);
                        yield return new WaitForSeconds(s.play);
                        SetState(RunState.Paused);
                    }
                }

                // At least one frame passes per cycle, even when no step waited.
                yield return null;
            }
        }

        /// <summary>
        /// Plays just the first step with a positive play time and skips Preparing. It stays
        /// Playing for play + prepare seconds, so {prepare 1, play 3} gives 4 s. If no step
        /// qualifies, only the rim is hidden.
        /// </summary>
        private IEnumerator DotRoutineBossActivated()
        {
            while (GameManagers.Match.GetState() != MatchManager.State.PLAY)
            {
                yield return null;
            }

            foreach (Sequence s in dotSequence)
            {
                if (s.play > 0)
                {
                    SetState(RunState.Playing);
                    yield return new WaitForSeconds(s.play + s.prepare);
                    SetState(RunState.Paused);
                    break;
                }
            }

            _controlEventsChannel.TriggerEvent(e_mapRim, BoolEventData.c_False);
        }

        protected override void OnMatchStateChange(MatchManager.State state)
        {
            base.OnMatchStateChange(state);
            // Ending the match cancels every schedule and leaves the hazard Paused.
            if (state == MatchManager.State.END)
            {
                StopAllCoroutines();
                SetState(RunState.Paused);
            }
        }

        protected void _OnSetState(DamageOverTimeActor.RunState newState)
        {
            // Repeated states are ignored, so geometry triggers and effects do not restart.
            if (_currentState == newState)
                return;

            _currentState = newState;

            // Before OnGeometryAcquired the state is only recorded, not shown.
            if (_dotGeometry)
                _dotGeometry.SetState(newState);
        }

        #endregion

        #region Actor overrides

        protected override void OnGeometryAcquired(ActorGeometry geometry)
        {
            base.OnGeometryAcquired(geometry);
            _dotGeometry = geometry.GetComponent<DamageOverTimeGeometry>();
        }

        #endregion

        #region IBossActivable Members

        public virtual void Play()
        {
            _controlEventsChannel.TriggerEvent(e_mapRim, BoolEventData.c_True);
            StartCoroutine(DotRoutineBossActivated());
        }

        public virtual void Stop()
        {
            StopAllCoroutines();
            SetState(RunState.Paused);
        }

        public virtual bool IsReadyToUse()
        {
            // Ready only while the actor is in the Spawned or LastState state.
            return (State == States.Spawned || State == States.LastState);
        }

        public virtual float GetBossCooldown()
        {
            // Throws if OnStartMaster never loaded the parameters.
            return _parameters.bossActivationCooldown;
        }

        #endregion
    }
}
