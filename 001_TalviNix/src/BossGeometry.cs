/*
 * Drives the boss animator from geometry events: AnimationEventHandler maps each AnimationEvent id
 * onto animator triggers, floats and bools, rage FX and targeting, while Update eases walk
 * velocity and turn speed into animator parameters every frame. Avatars that are not the
 * controller also ease their root bone toward the pose stored by SetSyncRotation and
 * SetSyncPosition, and ease the target shown by a spawned CursorSprite. A LineRenderer draws from
 * the gaze transform to the target once a TargetPos event has arrived. OnGeometryChanged carries
 * animator controller, event handlers and rage state over from the geometry being replaced.
 */
using UnityEngine;
using System.Collections;
using TalviNix.Progression;

namespace TalviNix
{
	public class BossGeometry : AvatarGeometry
	{
		public enum AnimationEvent
		{
			VelocityUpdate        = 0x00,
			Turn,
			Attack,
			SecondaryAttack,
			SpecialAttack,
			SpecialAttackLoop,
			SpecialAttackTrigger,
			Die,
			Rage,
			TargetPos,
			MegaDamage,
			EndGame,
			Greet,
			Upgrade,
			FreezeFrames,
			Gadget,
			PrimaryAttackSpeed,
			SecondaryAttackSpeed,
		};

		[Header("FX")]
		public ParticleSystem rageFx;
		public LineRenderer gazeToTargetLine;
		/// <summary>
		/// Fraction of the gaze-to-target distance skipped at the line's start; 0 starts the line
		/// at the gaze transform.
		/// </summary>
		public float gazeToTargetLineOffset = 0.0f;
		public Transform centerFxTransform;

		[Header("Turn")]
		public bool updateTurnAnimation = true;
		public float turnLerpSpeed = 2.0f;

		[Header("Animation")]
		public bool syncRootBone = false;
		public bool syncMovement = false;

		[Header("Layers")]
		public bool attackUsesSeparateLayer = true;

		[Header("Experimental")]
		public float freezeFramesTime = 0.2f;

		[Header("Target")]
		public GameObject cursorPrefab;
		public GeometryCustomizationHelper customizationHelper;

		// Lerp speeds for heckle avatars when they don't get sync data in a while
		protected static float _rotLerpSpeed = 0.45f;
		protected static float _posLerpSpeed = 0.35f;

		public Transform commonSenseForward;

		protected Transform _gazeTr;

		protected Coroutine _freezeFramesRoutine = null;

		protected Transform GazeTransform
		{
			get
			{
				// The gaze transform is looked up once from the line renderer and cached; it stays
				// null while no line is assigned.
				if (_gazeTr == null && gazeToTargetLine)
				{
					_gazeTr = gazeToTargetLine.transform;
				}
				return _gazeTr;
			}
		}

		/// <summary>
		/// _targetPos is what is drawn this frame; remote avatars ease it toward _desiredTargetPos,
		/// the controlling avatar writes it directly. _targetPosUpdate switches the gaze line on
		/// after the first TargetPos event.
		/// </summary>
		protected Vector3 _targetPos = Vector3.zero;
		protected Vector3 _desiredTargetPos = Vector3.zero;
		protected bool _targetPosUpdate = false;

		protected float _currentTurnSpeed = 0.0f;
		protected float _desiredTurnSpeed = 0.0f;

		protected bool _attacking = false;
		protected bool _secondaryAttacking = false;
		protected bool _specialAttacking = false;

		protected Coroutine _primaryAttackLayerWeightRoutine = null;

		protected const string param_horizontal = "Horizontal";
		protected const string param_vertical = "Vertical";
		protected const string param_turn = "Turn";
		protected const string param_specialAttack = "SpecialAttack";
		protected const string param_specialAttackTrigger = "SpecialAttackTrigger";
		protected const string param_specialAttackLoop = "SpecialAttackLoop";
		protected const string param_secondaryAttack_play = "SecondaryAttack";
		protected const string param_primaryAttack_play = "PrimaryAttack";
		protected const string param_die = "Die";
		protected const string param_megaDamage = "MegaDamage";
		protected const string param_greet = "Greet";
		protected const string param_upgrade = "Upgrade";
		protected const string param_primaryAttackSpeed = "PriAttackSpeed";
		protected const string param_secondaryAttackSpeed = "SecAttackSpeed";

		protected const string layer_primaryAttack = "PrimaryAttackLayer";

		protected override void Start()
		{
			base.Start();

			if (GazeTransform)
			{
				_targetPos = GazeTransform.position;
			}
		}

		protected virtual void Update()
		{
			// SmoothDamp keeps its velocity state in _refWalkVel between frames, so walk blends
			// ease in and out over walkTransitionTime.
			_currentWalkVelocity = Vector2.SmoothDamp(_currentWalkVelocity, _desiredWalkVelocity, ref _refWalkVel, walkTransitionTime, float.MaxValue, Time.deltaTime);

			if (updateTurnAnimation)
			{
				// Lerp by turnLerpSpeed × deltaTime: at 2 and 60 fps each frame covers about 3% of
				// the remaining gap.
				_currentTurnSpeed = Mathf.Lerp(_currentTurnSpeed, _desiredTurnSpeed, turnLerpSpeed * Time.deltaTime);
			}

			if (animator && animator.runtimeAnimatorController)
			{
				if (updateTurnAnimation)
				{
					animator.SetFloat(param_turn, _currentTurnSpeed);
				}
				
				if (updateWalkAnimation)
				{
					animator.SetFloat(param_horizontal, _currentWalkVelocity.x);
					animator.SetFloat(param_vertical, _currentWalkVelocity.y);
				}
			}
			if (!Avatar.AvatarState.isController)
			{
				if (syncRootBone)
				{
					rootBone.localRotation = Quaternion.Slerp(rootBone.localRotation, _targetSyncRotation, _rotLerpSpeed);
					rootBone.localPosition = Vector3.Lerp(rootBone.localPosition, _targetSyncPosition, _posLerpSpeed);
				}

				// Halves the gap every frame: a 4-unit jump shrinks to 2, 1, then 0.5 over three
				// frames.
				_targetPos = Vector3.Lerp(_targetPos, _desiredTargetPos, 0.5f);
				if(_cursorSprite)
				{
					_cursorSprite.SetPosition(Avatar.transform.position, _targetPos);
				}
			}

			if (GazeTransform)
			{
				if (_targetPosUpdate)
				{
					if (!gazeToTargetLine.enabled)
					{
						gazeToTargetLine.enabled = true;
					}
					int length = gazeToTargetLine.positionCount;
					// Points are spread evenly from start to target: with 5 points the lerp
					// factors are 0, 0.25, 0.5, 0.75 and 1.
					for (int i = 0; i < length; ++i)
					{
						var pos = GazeTransform.position;
						if (gazeToTargetLineOffset > 0.0f)
						{
							// With an offset of 0.2 the line starts 20% of the way from the gaze
							// transform to the target.
							pos += ((_targetPos - pos) * gazeToTargetLineOffset);
						}
						gazeToTargetLine.SetPosition(i, Vector3.Lerp(pos, _targetPos, (float)i / (length - 1)));
					}
				}
				else if (gazeToTargetLine.enabled)
				{
					gazeToTargetLine.enabled = false;
				}
			}
			if (centerFxTransform)
			{
				// Resets the world rotation every frame so the effect stays unrotated however the
				// parent turns.
				centerFxTransform.transform.rotation = Quaternion.Euler(Vector3.zero);
			}
		}

		/// <summary>
		/// Only stores the pose; Update applies it to the root bone when syncRootBone is set and
		/// the avatar is not the controller.
		/// </summary>
		public void SetSyncRotation(Quaternion rotation)
		{
			_targetSyncRotation = rotation;
		}

		public void SetSyncPosition(Vector3 position)
		{
			_targetSyncPosition = position;
		}

		public override void Setup(AvatarConfiguration config)
		{
			base.Setup(config);

			customizationHelper.RefreshLook(Avatar.PlayerCharacter.Customization);
		}

		/// <summary>
		/// Runs base handling first, then acts on the event id; ids outside the enum match no case
		/// and are ignored here.
		/// </summary>
		public override void AnimationEventHandler(int eventId, IEventData data)
		{
			base.AnimationEventHandler(eventId, data);

			AnimationEvent e = (AnimationEvent)eventId;
			switch (e)
			{
				case AnimationEvent.VelocityUpdate:
					Vector2EventData vec2Data = (Vector2EventData)data;

					if(syncMovement)
					{
						_desiredTurnSpeed = vec2Data.value.x;
					}

					_desiredWalkVelocity = vec2Data.value;
					break;
				case AnimationEvent.Turn:
					_desiredTurnSpeed = ((FloatEventData)data).value;
					break;
				case AnimationEvent.Attack:
					bool attacking = ((BoolEventData)data).value;
					// Repeated values are ignored, so the trigger fires only on the change to true
					// while the layer fades both ways.
					if (attacking == _attacking)
					{
						break;
					}

					_attacking = attacking;

					if (_attacking)
					{
						animator.SetTrigger(param_primaryAttack_play);
					}

					if (attackUsesSeparateLayer)
					{
						_TogglePrimaryAttackLayer(_attacking);
					}

					break;
				case AnimationEvent.SecondaryAttack:
					bool secondaryAttacking = ((BoolEventData)data).value;
					if (_secondaryAttacking == secondaryAttacking)
					{
						break;
					}

					_secondaryAttacking = secondaryAttacking;

					// Only the start of a secondary attack fires a trigger; ending it just records
					// the state.
					if (!_secondaryAttacking)
					{
						break;
					}

					animator.SetTrigger(param_secondaryAttack_play);

					break;

				case AnimationEvent.SpecialAttack:
					_specialAttacking = ((BoolEventData)data).value;

					if (!_specialAttacking)
					{
						break;
					}

					animator.SetTrigger(param_specialAttack);
					// Holds the rage FX during the special attack: a Rage false event will not
					// stop it until SpecialAttackLoop false clears this flag.
					_bossRageLoop = true;

					break;
				case AnimationEvent.SpecialAttackLoop:
					bool looping = ((BoolEventData)data).value;
					animator.SetBool(param_specialAttackLoop, looping);
					_bossRageLoop = looping;
					break;
				case AnimationEvent.SpecialAttackTrigger:
					// Triggers are accepted only inside a special attack and only when true.
					if (!_specialAttacking)
					{
						break;
					}

					bool trigger = ((BoolEventData)data).value;
					if (!trigger)
					{
						// Let's not use false triggers for this anim event
						break;
					}
					animator.SetTrigger(param_specialAttackTrigger);
					break;
				case AnimationEvent.Die:
					animator.SetTrigger(param_die);

					// Dying fades the primary attack layer toward zero weight, so it no longer
					// blends over the death animation.
					if (attackUsesSeparateLayer)
					{
						_TogglePrimaryAttackLayer(false);
					}
					break;
				case AnimationEvent.Rage:
					bool raging = ((BoolEventData)data).value;
					if (raging)
					{
						if (rageFx)
						{
							rageFx.Play(true);
						}
					}
					else
					{
						if (rageFx)
						{
							if (!_bossRageLoop)
							{
								rageFx.Stop(true);
							}
						}
					}
					break;
				case AnimationEvent.TargetPos:
					var pos = ((Vector3EventData)data).value;
					// Remote avatars create the cursor sprite on the first target and let Update
					// ease toward it; the controlling avatar takes the position as is and gets no
					// sprite here.
					if (!Avatar.AvatarState.isController)
					{
						if (_cursorSprite == null)
						{
							var go = GameObject.Instantiate(cursorPrefab);
							_cursorSprite = go.GetComponent<CursorSprite>();
						}

						_desiredTargetPos = pos;
					}
					else
					{
						_targetPos = pos;
					}

					_targetPosUpdate = true;
					break;
				case AnimationEvent.MegaDamage:
					var damage = ((BoolEventData)data).value;
					if (damage)
					{
						animator.SetTrigger(param_megaDamage);

						if (attackUsesSeparateLayer)
						{
							_TogglePrimaryAttackLayer(false);
						}
					}
					break;
				case AnimationEvent.Greet:
					animator.SetTrigger(param_greet);
					break;
				case AnimationEvent.Upgrade:
					animator.SetTrigger(param_upgrade);
					break;
				case AnimationEvent.FreezeFrames:
					// A new freeze stops the running coroutine before its speed reset, so
					// overlapping events extend the freeze rather than ending it early.
					if (freezeFramesTime > 0.0f)
					{
						if (_freezeFramesRoutine != null)
						{
							StopCoroutine(_freezeFramesRoutine);
						}

						_freezeFramesRoutine = StartCoroutine(FreezeFramesRoutine());
					}
					break;
				case AnimationEvent.Gadget:
					animator.SetTrigger("Gadget");
					break;
				case AnimationEvent.PrimaryAttackSpeed:
					// The as cast yields null for other payload types, so these events need
					// FloatEventData.
					var primaryAttackSpeed = data as FloatEventData;
					animator.SetFloat(param_primaryAttackSpeed, primaryAttackSpeed.value);
					break;
				case AnimationEvent.SecondaryAttackSpeed:
					var secondaryAttackSpeed = data as FloatEventData;
					animator.SetFloat(param_secondaryAttackSpeed, secondaryAttackSpeed.value);
					break;
			}
		}

		/// <summary>
		/// Pauses the animator for freezeFramesTime, then sets speed to 1 rather than to any
		/// earlier speed.
		/// </summary>
		protected IEnumerator FreezeFramesRoutine()
		{
			animator.speed = 0.0f;
			yield return new WaitForSeconds(freezeFramesTime);
			animator.speed = 1.0f;
		}

		/// <summary>
		/// Called on the new geometry with the one it replaces, which must be a BossGeometry.
		/// Replays the current rage state if the old one had rage FX, takes over its animator
		/// controller and event handlers, and fires Upgrade unless silent.
		/// </summary>
		public override void OnGeometryChanged(AvatarGeometry oldGeometry, bool silent = false)
		{
			var old = oldGeometry as BossGeometry;
			if (old.rageFx != null)
			{
				if (Avatar.AvatarState.IsRaging)
				{
					Avatar.TriggerAnimationEvent((int)AnimationEvent.Rage, BoolEventData.c_True);
				}
				else
				{
					Avatar.TriggerAnimationEvent((int)AnimationEvent.Rage, BoolEventData.c_False);
				}
			}

			animator.runtimeAnimatorController = oldGeometry.animator.runtimeAnimatorController;

			// The geometry event delegate is replaced by a copy, while animator event handlers are
			// added to any already subscribed.
			OnGeometryEvent = (oldGeometry.OnGeometryEvent.Clone() as System.Action<int, IEventData>);
            _animatorEvents.OnAnimatorEvent += (oldGeometry.OnAnimatorEvent.Clone() as System.Action<string>);

			if (!silent)
			{
				Avatar.TriggerAnimationEvent((int)AnimationEvent.Upgrade, BoolEventData.c_True);
			}
		}

		private bool _bossRageLoop = false;

		private Vector2 _refWalkVel;

		/// <summary>
		/// Instantiated apart from this object, so OnDestroy destroys it explicitly.
		/// </summary>
		private CursorSprite _cursorSprite = null;

		private Vector3 _targetSyncPosition = Vector3.zero;
		private Quaternion _targetSyncRotation = Quaternion.identity;

		/// <summary>
		/// Stops any running fade first so two fades cannot fight over the layer weight, then
		/// starts _LerpLayerWeight on PrimaryAttackLayer toward 1 or 0.
		/// </summary>
		private void _TogglePrimaryAttackLayer(bool visible)
		{
			if (_primaryAttackLayerWeightRoutine != null)
			{
				StopCoroutine(_primaryAttackLayerWeightRoutine);
			}

			_primaryAttackLayerWeightRoutine = StartCoroutine(_LerpLayerWeight(layer_primaryAttack, (visible? 1 : 0), 0.1f));
		}

		private void OnDestroy()
		{
			if (_cursorSprite != null)
			{
				Destroy(_cursorSprite.gameObject);
			}
		}
	}
}
