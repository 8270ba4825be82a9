/*
 * Visual side of a minion that turns gameplay state into animator parameters, sounds and effects.
 * Awake sets up an optional scale-in from zero and a hidden death model. Start plays spawn sounds,
 * subscribes to animator events and tints the lifebar with the owner's colour. Each Update blends
 * a Turn value from the yaw change and feeds Move with speed averaged over three frames. Die swaps
 * in the death model or fires the death trigger, and may detach the object and sink it before
 * destroying it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TalviNix.Progression;

namespace TalviNix
{
    public class MinionGeometry : ActorGeometry
    {
        [Header("Minion Components")]
        public Animator minionAnimator;
        public GameObject minionGeometry;
        public Lifebar lifebar;

        [Header("Sounds")]
        public AudioSource spawnSoundsSource;
        public bool spawnSoundsOneShot;
        public AudioClipList spawnSounds;

        public AudioSource movementSoundsSource;
        public bool movementSoundsOneShot = true;
        public AudioClipList movementSounds;

        public AudioSource attackSoundsSource;
        public bool attackSoundsOneShot;
        public AudioClipList attackSounds;

        public AudioSource deathkSoundsSource;
        public bool deathSoundsOneshot;
        public AudioClipList deathSounds;

        [Header("Attack")]
        public bool multiAttack;
        public bool triggerAttack;

        [Header("Turn")]
        public bool turnAnimation;
        [Range(0, 1)]
        public float turnBlend                   = 0.2f;
        /// <summary>
        /// Yaw change in degrees per second below which Turn decays toward zero; larger changes are
        /// divided by it to form the turn input.
        /// </summary>
        public float turnDeltaAngle              = 3f;
        public float turnBlendSpeed              = 2f;
        /// <summary>
        /// Rate used when the turn input's sign opposes the current Turn, so reversing direction (6
        /// by default) is faster than building up (2).
        /// </summary>
        public float turnBlendSpeedOpposing      = 6f;

        [Header("Spawn")]
        public float spawnScaleTime              = 0f;
        public AnimationCurve spawnScaleCurve;

        [Header("Death")]
        public bool sinkIntoGround;
        public float sinkDelay                   = 2;
        public float sinkTime                    = 2;
        /// <summary>
        /// Replaced in Awake by an instance parented under this object and kept hidden until Die.
        /// </summary>
        public GameObject deathGeometryOverride = null;
        GeometryCustomizationHelper_AutoMinion _deathGeometryGch;

        /// <summary>
        /// When false, Update feeds 0 to Move whatever the actual motion.
        /// </summary>
        bool _isMoving                           = true;
        public bool IsMoving { get => _isMoving; set => _isMoving = value; }
        
        float _deltaAngle                        = 0;

        float _turnValue                         = 0;
        Quaternion _lastRot                      = Quaternion.identity;
        Vector3 _lastPos                         = Vector3.zero;

        const string c_turnParam                 = "Turn";
        const string c_attackSpeedParam          = "AttackSpeedMulti";
        const string c_movementSpeedParam        = "MoveSpeedMulti";
        const string c_moveParam                 = "Move";
        const string c_attackIdParam             = "AttackId";
        const string c_attackTriggerParam        = "Attack";
        const string c_attackPhaseParam          = "AttackPhase";
        const string c_deathParam                = "Death";

        /// <summary>
        /// Distance in units the object drops during _SinkRoutine.
        /// </summary>
        float _sinkDepth                         = 5f;
        /// <summary>
        /// Ring buffer of the last three per-frame position deltas; _dIdx is the slot to overwrite
        /// next.
        /// </summary>
        float[] _deltas;
        int _dIdx;

        Renderer[] _renderers;
        public Renderer[] Renderers
        {
            get
            {
                // Collected on first access and cached, so renderers added later are not included.
                if (_renderers == null)
                {
                    _renderers = gameObject.GetComponentsInChildren<Renderer>();
                }
                return _renderers;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // The authored scale is recorded before zeroing so the coroutine grows back to it.
            if (spawnScaleTime != 0)
            {
                Vector3 targetScale = minionGeometry.transform.localScale;
                minionGeometry.transform.localScale = Vector3.zero;
                StartCoroutine(_SpawnRoutine(targetScale));
            }

            if(deathGeometryOverride != null)
            {
                // The field now holds the live instance, so Die and OnEnable work on the copy, not
                // the prefab.
                deathGeometryOverride = Instantiate(deathGeometryOverride, transform);
                _deathGeometryGch = deathGeometryOverride.GetComponent<GeometryCustomizationHelper_AutoMinion>();
                deathGeometryOverride.transform.Defaults(true, true, false);
                deathGeometryOverride.SetActive(false);
            }
        }

        protected override void Start()
        {
            base.Start();

            // Starting from the current rotation avoids a false turn on the first Update.
            _lastRot = _transform.rotation;
            // Update writes into this buffer; Unity runs Start before the first Update, so it
            // exists in time.
            _deltas = new float[3];

            if (spawnSoundsSource && spawnSounds)
            {
                spawnSounds.Play(ref spawnSoundsSource, spawnSoundsOneShot);
            }

            AnimatorEventReceiver receiver = GetComponentInChildren<AnimatorEventReceiver>();
            if (receiver)
            {
                receiver.OnAnimatorEvent += _OnAnimatorEvent;
            }

            // The lifebar is tinted only when a player entity exists for the owner id.
            PlayerEntity playerEntity = PlayerEntity.GetPlayerEntity(TargetObject.ownerId);
            if (playerEntity != null)
            {
                lifebar.SetColor(playerEntity.character.RoomPlayer.Description.color);
            }
        }

        protected override void Update()
        {
            base.Update();

            if (turnAnimation && minionAnimator.isActiveAndEnabled)
            {
                // Signed shortest yaw difference since the last frame, between -180 and 180
                // degrees.
                _deltaAngle = Mathf.DeltaAngle(_lastRot.eulerAngles.y, _transform.rotation.eulerAngles.y);

                // With turnDeltaAngle 3 at 60 fps the threshold is 0.05 degrees per frame; smaller
                // changes let Turn fall toward 0 at turnBlendSpeed per second.
                if (Mathf.Abs(_deltaAngle) < turnDeltaAngle * Time.deltaTime)
                {
                    _turnValue = Mathf.MoveTowards(_turnValue, 0, turnBlendSpeed * Time.deltaTime);
                }
                else
                {
                    // A 1.5 degree change with turnDeltaAngle 3 becomes 0.5; at blend speed 2 and
                    // dt 1/60 that adds about 0.017 to Turn.
                    _deltaAngle /= turnDeltaAngle;
                    // Mathf.Sign returns 1 for zero, so a Turn of exactly 0 counts as positive and
                    // a left turn from rest uses the opposing speed.
                    if (Mathf.Sign(_deltaAngle) != Mathf.Sign(_turnValue))
                    {
                        _turnValue += _deltaAngle * turnBlendSpeedOpposing * Time.deltaTime;
                    }
                    else
                    {
                        _turnValue += _deltaAngle * turnBlendSpeed * Time.deltaTime;
                    }
                }

                // Clamped so the animator's Turn blend stays within -1 to 1.
                _turnValue = Mathf.Clamp(_turnValue, -1, 1);

                minionAnimator.SetFloat(c_turnParam, _turnValue);

                _lastRot = _transform.rotation;
            }

            // calculate delta movement, to counteract the moments when root motion is on and the movement speed changes so it doesn't play catch up
            _deltas[_dIdx] = VectorMath.V3DeltaMagnitude(transform.position, _lastPos);
            // The index cycles 0, 1, 2; until three frames have run the unused slots are zero, and
            // _lastPos starts at the origin, so the first sample is the distance from it.
            _dIdx          = (_dIdx + 1) % 3;
            // average out last three frames
            if (IsMoving)
            {
                // Mean distance per frame divided by deltaTime gives units per second; deltas 0.1,
                // 0.1, 0.1 at dt 0.02 give Move 5.
                Move((_deltas[0] + _deltas[1] + _deltas[2]) / 3f / Time.deltaTime);
            }
            else
            {
                Move(0);
            }

            _lastPos = transform.position;
        }

        protected virtual void OnEnable()
        {
            // Re-enabling hides the death model and shows the animated one again, undoing Die's
            // swap.
            if (deathGeometryOverride != null)
            {
                deathGeometryOverride.SetActive(false);
                minionAnimator.gameObject.SetActive(true);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            StopAllCoroutines();
        }

        // animator setters
        public virtual void Move(float value)
        {
            // Animator setters do nothing while the animator is inactive or disabled.
            if (minionAnimator.isActiveAndEnabled)
            {
                minionAnimator.SetFloat(c_moveParam, value);
            }
        }

        public virtual void SelectAttack(int attackId)
        {
            // Only multi-attack minions take an attack id; -1 sets the id without firing the
            // attack trigger.
            if (multiAttack && minionAnimator.isActiveAndEnabled)
            {
                minionAnimator.SetInteger(c_attackIdParam, attackId);

                if (attackId != -1 && triggerAttack)
                {
                    minionAnimator.SetTrigger(c_attackTriggerParam);
                }
            }
        }

        public virtual void Attack(int phase)
        {
            if (minionAnimator.isActiveAndEnabled)
            {
                minionAnimator.SetInteger(c_attackPhaseParam, phase);
            }
        }

        public virtual void SetAttackAnimSpeed(float value)
        {

        }

        public virtual void SetMoveAnimSpeed(float value)
        {

        }

        public virtual void Die()
        {
            // With a death model, the animated object is hidden instead of firing the death
            // trigger, and no death sound plays.
            if(deathGeometryOverride != null)
            {
                transform.SetParent(null); // Otherwise, when the parent despawns, so does the geometry
                deathGeometryOverride.SetActive(true);
                minionAnimator.gameObject.SetActive(false);

                // Apply the owner's customization to the death geometry
                if(_deathGeometryGch != null)
                {
                    _deathGeometryGch.CustomizationOverride(TargetObject.ownerId);
                }
            } else {
                minionAnimator.SetTrigger(c_deathParam);

                if (deathkSoundsSource && deathSounds)
                {
                    deathSounds.Play(ref deathkSoundsSource, deathSoundsOneshot);
                }
            }

            // Sinking detaches the object so it outlives its parent; _SinkRoutine destroys it
            // afterwards.
            if (sinkIntoGround)
            {
                _transform.SetParent(null);
                StartCoroutine(_SinkRoutine());
            }
        }

        protected virtual void _OnAnimatorEvent(string eventName)
        {
            switch (eventName)
            {
                //steps event from animation
                case "Step":
                {
                    // A step sound still playing is stopped first so steps do not overlap on the
                    // same source.
                    if (movementSounds && movementSoundsSource)
                    {
                        if (movementSoundsSource.isPlaying)
                        {
                            movementSoundsSource.Stop();
                        }

                        movementSounds.Play(ref movementSoundsSource, movementSoundsOneShot);
                    }

                    break;
                }

                // hit event from animation, in case of explode shroom for now
                case "Hit":
                {
                    // Only the master copy forwards the hit to the minion's attack.
                    if (TargetObject && TargetObject.isMaster)
                    {
                        (TargetObject as BaseMinion).MinionAttack.Hit();
                    }
                    break;
                }
            }
        }

        public virtual void PlayAnimation(int id)
        {
            // Trigger and EventId are set in the same frame, so the animator reads both together
            // on its next evaluation.
            minionAnimator.SetTrigger("Event");
            minionAnimator.SetInteger("EventId", id);
        }

        IEnumerator _SpawnRoutine(Vector3 targetScale)
        {
            float time = 0f;
            while (time < spawnScaleTime)
            {
                // The curve is sampled at normalized time 0 to 1 and scales the recorded target.
                minionGeometry.transform.localScale = targetScale * spawnScaleCurve.Evaluate(time / spawnScaleTime);
                time += Time.deltaTime;

                yield return null;
            }

            // Snaps to the exact target because the last loop step usually stops short of 1.
            minionGeometry.transform.localScale = targetScale;
        }

        protected IEnumerator _SinkRoutine()
        {
            if (sinkDelay > 0)
            {
                yield return new WaitForSeconds(sinkDelay);
            }

            Vector3 initialPos = _transform.position;
            Vector3 targetPos = _transform.position + Vector3.down * _sinkDepth;

            float time = 0;
            while (time < sinkTime)
            {
                float t = time / sinkTime;
                _transform.position = Vector3.Lerp(initialPos, targetPos, t);
                time += Time.deltaTime;
                yield return null;
            }

            _transform.position = targetPos;
            // Destroys the whole object once it has sunk _sinkDepth units.
            Destroy(gameObject);
        }
    }
}
