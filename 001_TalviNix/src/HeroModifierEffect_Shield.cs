/*
 * Animates a shield's visual sphere and its break effect. Setup grows the sphere from zero along
 * scaleUpCurve, and armor commands from the modifier resize both visuals at once. Near the end of
 * the duration the sphere starts blinking. End stops the blinking and shrinks the sphere, and base
 * End runs only after that shrink. targetScale is shared between the scale coroutine and armor
 * updates, so an update arriving mid-animation retargets it.
 */
using System.Collections;

using UnityEngine;

namespace TalviNix
{
	public class HeroModifierEffect_Shield : ModifierEffect
	{
		#region Members

		[Header("General")]
		public Transform shieldFx;

		public float sphereRadiusOffset = 2f;
		
		public Transform breakFx;

		[Header("Anim")]
		public AnimationCurve scaleUpCurve;

		public float scaleUpTime = 0.3f;

		public AnimationCurve scaleDownCurve;

		public float scaleDownTime = 0.2f;

		protected ModifierShieldParameters _shieldParams;

		protected Coroutine _scaleRoutine;

		protected Coroutine _flickerRoutine;

		protected bool _flickerTrigger = false;

		protected Quaternion _initialShieldRotation;

		private HeroModifierStack _heroStack;
		private bool _weaponStopQueued = false;

		#endregion

		#region Methods

		protected override void Awake()
		{
			base.Awake();
			_initialShieldRotation = shieldFx.rotation;
		}

		private float _armor;
		
		public override void Setup(ModifierStack modifierStack, ModifierParameters parameters)
		{
			base.Setup(modifierStack, parameters);

			_shieldParams = _parameters as ModifierShieldParameters;
			_armor = _shieldParams.totalArmor;
			_heroStack = _modifierStack as HeroModifierStack;

			if (_scaleRoutine != null)
			{
				StopCoroutine(_scaleRoutine);
			}

			_scaleRoutine = StartCoroutine(ScaleAnim(true, scaleUpCurve, scaleUpTime));

			// scale break fx
			breakFx.SetGlobalScale(GetSphereScale());
		}

		protected override void Update()
		{
			base.Update();

			shieldFx.rotation = _initialShieldRotation;

			// Flicker starts once, flickerDuration before the duration ends: a duration of 10 with
			// a flickerDuration of 2 starts it after 8 seconds.
			if ((_flickerTrigger == false) && (Time.time - _startTime > _shieldParams.duration - _shieldParams.flickerDuration))
			{
				_flickerTrigger = true;
				_flickerRoutine = StartCoroutine(Flicker());
			}
			
			// The stop request stays queued and is retried every frame until the rage attack
			// action is actually playing, then it is cleared.
			if (_weaponStopQueued)
			{
				if (_heroStack && _heroStack.GetHeroWeapon().IsActionPlaying((int)HeroWeapon.WeaponAction.RageAttack_1))
				{
					_heroStack.GetHeroWeapon().StopAction((int)HeroWeapon.WeaponAction.RageAttack_1);
					_weaponStopQueued = false;
				}
			}
		}

		public override void End()
		{
			// Flicker may have left the sphere hidden, so it is re-enabled before the shrink
			// starts.
			if (_flickerRoutine != null)
			{
				StopCoroutine(_flickerRoutine);
				shieldFx.gameObject.SetActive(true);
			}

			if (_scaleRoutine != null)
			{
				StopCoroutine(_scaleRoutine);
			}

			_scaleRoutine = StartCoroutine(ScaleAnim(false, scaleDownCurve, scaleDownTime));
			
			_weaponStopQueued = true;
		}

		public override void OnDataReceived(Modifier.CommandEventData data)
		{
			base.OnDataReceived(data);
			switch ((HeroModifier_Shield.Commands) data.modifierCommandId)
			{
				case HeroModifier_Shield.Commands.BreakShield:
					breakFx.gameObject.SetActive(true);
					_weaponStopQueued = true;
					break;

				case HeroModifier_Shield.Commands.ArmorPercentageUpdate:
					if (!(data is Modifier.DamageModifierCommandData d)) return;
					// The modifier sends its remaining armor in the damage field, truncated to a
					// whole number.
					_armor = d.damage;
					
					targetScale = GetSphereScale();
					
					breakFx.SetGlobalScale(targetScale);
					shieldFx.SetGlobalScale(targetScale);

					break;
			}
		}

		private IEnumerator ScaleAnim(bool active, AnimationCurve scaleCurve, float scaleTime)
		{
			if (active)
			{
				shieldFx.SetGlobalScale(Vector3.zero);
			}
			_shieldActive = active;

			initialScale = shieldFx.lossyScale;
			targetScale = active ? GetSphereScale() : Vector3.zero;

			float time = 0f;

			// If scaleTime is zero or less, the loop is skipped and the line after it snaps
			// straight to the target. Otherwise the last evaluated step is below 1, and that snap
			// lands exactly on the target.
			while (time < scaleTime)
			{
				float value = scaleCurve.Evaluate(time / scaleTime);

				shieldFx.SetGlobalScale(initialScale + (targetScale - initialScale) * value);

				time += Time.deltaTime;
				yield return null;
			}

			shieldFx.SetGlobalScale(targetScale);

			if (!active)
			{
				// The base End is deferred to here, so the effect ends only after the shrink
				// completes.
				base.End();
			}
		}

		private Vector3 initialScale;
		private Vector3 targetScale;
		private bool _shieldActive;
		
		private IEnumerator Flicker()
		{
			var active = false;
			while (true)
			{
				// The first pass hides the sphere. Visibility then toggles every flickerEvery
				// seconds until End stops the routine.
				shieldFx.gameObject.SetActive(active);
				active = !active;
				yield return new WaitForSeconds(_shieldParams.flickerEvery);
			}
		}

		private Vector3 GetSphereScale()
		{
			// This is the diameter of the modifier's collider radius plus sphereRadiusOffset.
			// Radius 5, ratio 0.3, offset 2 and half the total armor give 1.5 + 1.75 + 2 = 5.25,
			// doubled to 10.5.
			var sphere = (_shieldParams.radius * _shieldParams.minRadiusRatio) +
						 ((_shieldParams.radius * _armor / _shieldParams.totalArmor) *
						  (1 - _shieldParams.minRadiusRatio)) + sphereRadiusOffset;

			sphere *= 2;

			return new Vector3(sphere, sphere, sphere);
		}

		#endregion	
	}
}
