/*
 * Drives a boss-controlled cursor. Each Update, once a BossController is attached, it scales the
 * horizontal and vertical axis values by sensitivity and optional inversion. It also gives its
 * transform position to the game camera as a tracking target. Setup attaches the controller,
 * registers with the camera when camTrack is on, and subscribes to match state changes that toggle
 * _active. OnDestroy removes that subscription. A positive WobbleAmount starts a coroutine that
 * drifts WobbleVector toward random offsets, then eases it back to zero.
 */
using System.Collections;
using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Boss Cursor
	/// </summary>
	public class BossCursor : MonoBehaviour, IGameCam
	{
        [Header ("General")]
        public bool input = true;
		public float cursorSensitivity = 0.1f;
        public bool invertXaxis;
		public bool invertYaxis;

        [Header ("Camera Tracking")]
        public bool camTrack = true;
        public float height = 5;


        protected float _xAxis;
		protected float _zAxis;

		protected Vector3 _desiredPosition;
		/// <summary>
		/// Set by the DesiredPosition setter, so an assigned position can be told apart from the
		/// default zero vector.
		/// </summary>
		protected bool _desiredPositionSet;

		private float _wobbleAmount;
		public BossController AttachedController { get { return _controller; } }

		public float SpeedMultiplier
		{
			get { return _speedMultiplier; }
			// Negative values are clamped to 0.
			set { _speedMultiplier = Mathf.Max(0f, value); }
		}
		public float WobbleAmount
		{
			get
			{
				return _wobbleAmount;
			}
			set
			{
				_wobbleAmount = Mathf.Max(0f, value);
				// Only one wobble coroutine runs at a time; the routine clears this field when it
				// finishes, so a later positive value starts a fresh one.
				if (_wobbleAmount > 0f && _wobbleRoutine == null)
					_wobbleRoutine = StartCoroutine(WobbleRoutine());
			}
		}
		public float Horizontal
		{
			get { return _xAxis;  }
			set { _xAxis = value; }
		}
		public float Vertical
		{
			get { return _zAxis; }
			set { _zAxis = value; }
		}
		public Vector3 DesiredPosition
		{
			get { return _desiredPosition; }
			set
			{
				_desiredPosition = value;
				_desiredPositionSet = true;
			}
		}
		public float WobbleFrequency { get; set; }
		public Vector2 WobbleVector { get; private set; }

		protected float _speedMultiplier = 1;

        protected BossController _controller;
		protected Transform _transform;
		protected bool _active = false;

        // Wobble
        private Coroutine _wobbleRoutine;

		// Random variables
		private Vector2 _refRndVel;
		private Vector2 _rndVal;

		float IGameCam.Height { get { return height; } }
		Vector3 IGameCam.Position { get { return _transform.position;  } }

		public virtual void Awake()
		{
			_transform = transform;
		}
        public virtual void Update()
        {
			if (_controller == null)
				return;

			// The multiply is in place, so a value not rewritten between frames compounds: 1 with
			// sensitivity 0.1 becomes 0.1, then 0.01.
			_xAxis *= cursorSensitivity * (invertXaxis ? -1 : 1);
            _zAxis *= cursorSensitivity * (invertYaxis ? -1 : 1);
        }
		public virtual void OnDestroy()
		{
			if (GameManagers.Match != null)
				GameManagers.Match.OnStateChanged -= OnGameStateChanged;
		}

        public virtual void Setup(BossController controller)
        {
            _controller = controller;

			if (camTrack && GameCamera.instance)
				GameCamera.instance.AddTarget(this);

			if (GameManagers.Match != null)
				GameManagers.Match.OnStateChanged += OnGameStateChanged;
	    }
        public virtual Vector3 GetTarget()
        {
            return _transform.position;
        }
		public virtual Vector3 GetPosition()
		{
			return _transform.position;
		}

		protected virtual void OnGameStateChanged(MatchManager.State state)
		{
			switch(state)
			{
				case MatchManager.State.PLAY: 
					_active = true;
					break;
				case MatchManager.State.PAUSE:
				case MatchManager.State.END:
					_active = false;
					break;
				case MatchManager.State.WAIT:
					break;
			}
		}

		private IEnumerator WobbleRoutine()
		{
			// Keeps running after the amount reaches zero until the vector has decayed below 0.01.
			while (_wobbleAmount > 0f || WobbleVector.magnitude > 0.01f)
			{
				if (WobbleAmount > 0f)
				{
					// A new random target is picked once the vector reaches the previous target's
					// magnitude. The damping aims at twice the target, so it gets there.
					if (WobbleVector.magnitude >= _rndVal.magnitude)
						_rndVal = Random.insideUnitCircle * (Random.Range(0f,1f) * WobbleAmount);
					WobbleVector = Vector2.SmoothDamp(WobbleVector, _rndVal * 2f, ref _refRndVel, 1f / WobbleFrequency, 999f, Time.deltaTime);
				}
				else
				{
					WobbleVector = Vector2.SmoothDamp(WobbleVector, Vector2.zero, ref _refRndVel, 1f / WobbleFrequency, 999f, Time.deltaTime);
				}

				yield return new WaitForEndOfFrame();
			}

			// Snaps the small remainder to exactly zero.
			WobbleVector = Vector2.zero;
			_wobbleRoutine = null;
		}
	}
}
