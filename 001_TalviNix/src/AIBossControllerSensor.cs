/*
 * Steers the boss cursor toward a target position with deliberately imperfect aim. Each Evaluate
 * compares TargetPosition with the previous sample to detect warps and estimate velocity. At a
 * speed-dependent interval it predicts a point ahead along the movement; otherwise it applies a
 * random bias. The cursor's desired position becomes the computed point plus the bias, and
 * CursorPosition reports the cursor back. Initialize must run first to resolve the controller,
 * cursor and avatar state and to mark the first sample as a reset.
 */
using UnityEngine;
using TalviNix.Utils;

namespace TalviNix
{
	public class AIBossControllerSensor : AISensor
	{
		[Header("Input properties")]
		public AIVector3Property TargetPosition;


		[Header("Output properties")]
	    public AIVector3Property CursorPosition;

        [Header("Parameters")]
	    public float warpThreshold = 2.0f;
	    public float trackingOvershoot = 10.0f;
	    public float trackingSpreadAngle = 60.0f;
	    public float minTrackingError = 1.0f;
	    public float maxTrackingError = 3.0f;
        public float minEstimationDelay = 1.0f;
        public float maxEstimationDelay = 2.0f;
	    public float minRandomJitter = 1.0f;
	    public float maxRandomJitter = 5.0f;
	    public RangeCurve trackingSpeedCurve;

	    /// <summary>
	    /// Offset added on top of _computedTargetPos. It is either a direction near the movement or
	    /// a random unit direction, and may then be scaled by jitter.
	    /// </summary>
	    private Vector3 _targetBias = Vector3.zero;
	    private Vector3 _lastTargetPos = Vector3.zero;
	    /// <summary>
	    /// Aim point before bias. It snaps to the target on a reset or warp and moves to a
	    /// predicted point on each estimate.
	    /// </summary>
	    private Vector3 _computedTargetPos = Vector3.zero;
	    private Vector3 _targetVelocity = Vector3.zero;
	    private Vector3 _delta = Vector3.zero;

	    private BossAvatarState _avatarState;
		private BossController _controller;
		private BossCursor _cursor;
		/// <summary>
		/// Time of the previous sample; with _lastTargetPos it gives the velocity estimate.
		/// </summary>
		private float _lastTargetPosTime;
	    /// <summary>
	    /// Time of the last prediction; with _currentEstimationDelay it limits how often a new
	    /// prediction is made.
	    /// </summary>
	    private float _lastTargetEstimationTime;
	    private float _currentEstimationDelay;
		/// <summary>
		/// When set, the next sample snaps the aim to the target without estimating velocity.
		/// </summary>
		private bool _resetTarget;

		public override void Initialize()
		{
			base.Initialize();

			if (Agent.Owner)
			{
				_controller = Agent.Owner.GetComponent<BossController>();
				_cursor = _controller.Cursor;
				_avatarState = _controller.AvatarState as BossAvatarState;
			}

			// The first Evaluate has no previous sample to derive a velocity from, so it is forced
			// to snap.
			_resetTarget = true;
		}

		public override void Evaluate()
		{
			base.Evaluate();

		    if (_avatarState)
		    {
		        // Update controller's desired position
		        if (TargetPosition != null)
		        {
		            Vector3 targetPos = TargetPosition.Value;
		            // Velocity is cleared each frame and set again only when a usable time step
		            // exists.
		            _targetVelocity = Vector3.zero;
		            float now = Time.time;
		            bool useTrackingOffset = true;
		            bool useRandomJitter = true;

                    if (_resetTarget)
		            {
                        _computedTargetPos = targetPos;
		                _resetTarget = false;
                    }
                    else
		            {
                        // detect any noticeable warp in target position
                        VectorMath.V3Sub(targetPos, _lastTargetPos, out _delta);
                        // A jump larger than warpThreshold (default 2 units) between samples
                        // counts as a teleport. The aim snaps now, and the reset flag makes the
                        // next sample snap too, so the jump never turns into a velocity.
                        if (_delta.magnitude > warpThreshold)
                        {
                            _computedTargetPos = targetPos;
                            _resetTarget = true;
                        }
                        else
		                {
                            // Only update the target position if time has passed
                            float deltaT = now - _lastTargetPosTime;
                            // Guards the division below against two samples taken at the same
                            // time.
                            if (deltaT > Mathf.Epsilon)
                            {
                                _targetVelocity = _delta / deltaT;

                                float speed = _targetVelocity.magnitude;
                                float speedRatio = trackingSpeedCurve.GetValue(speed);
                                // The curve's output is the blend factor, and Mathf.Lerp clamps it
                                // to 0..1. With the defaults the delay spans 1 to 2 seconds; for
                                // example, a ratio of 0.5 gives 1.5 seconds.
                                _currentEstimationDelay = Mathf.Lerp(minEstimationDelay, maxEstimationDelay, speedRatio);
                                if (now - _lastTargetEstimationTime > _currentEstimationDelay)
                                {
                                    if (speed > Mathf.Epsilon)
                                    {
                                        // Random yaw within plus or minus trackingSpreadAngle
                                        // (default 60 degrees) around the movement direction.
                                        float spreadAngle = Random.Range(-trackingSpreadAngle, trackingSpreadAngle);
					                    _targetBias = Quaternion.Euler(0f, spreadAngle, 0f) * _delta.normalized;
					
					                    // Calculate magnitude of predictive bias movement
					                    float trackingError = Mathf.Lerp(minTrackingError, maxTrackingError, speedRatio);

                                        // Calculate predictive bias target position
                                        _computedTargetPos = targetPos + (_targetBias * trackingOvershoot * trackingError);
                                        // With the defaults and a speed ratio of 1, the predicted
                                        // point lies 10 × 3 = 30 units ahead along the spread
                                        // direction. Clearing the flag keeps that direction as the
                                        // bias, so a jitter of 2 places the cursor 32 units from
                                        // the target.
                                        useTrackingOffset = false;
					                }
                                    // Stamped even when speed is near zero, so a still target also
                                    // waits a full delay before the next estimate.
                                    _lastTargetEstimationTime = now;
					            }
                                else
		                        {
                                    // Between estimates both flags are cleared, which keeps the
                                    // previous predicted point and bias unchanged.
                                    useTrackingOffset = false;
                                    useRandomJitter = false;
                                }
                            }
                        }
                    }

		            if (useTrackingOffset)
                    {
                        // The int overload of Random.Range excludes the maximum, giving whole
                        // degrees from 0 to 359.
                        float angle = Random.Range(0, 360);
					    _targetBias = Quaternion.Euler(0f, angle, 0f) * Vector3.forward;
                    }

					if (useRandomJitter)
                    {
                        // Add random jitter to targetBias
                        var randomJitter = Random.Range(minRandomJitter, maxRandomJitter);
						// Jitter multiplies the current bias, so with the defaults a unit
						// direction becomes 1 to 5 units long.
						_targetBias *= randomJitter;
					}

                    // The sample is stored every frame, including warp frames, so the next delta
                    // is measured from the post-warp position.
                    _lastTargetPosTime = now;
					_lastTargetPos = targetPos;

					_controller.Cursor.DesiredPosition = _computedTargetPos + _targetBias;
				}

				// Update any cursor property holders
				if (CursorPosition)
		        {
		            CursorPosition.Value = _cursor.GetPosition();
		        }
		    }
		}
	}
}
