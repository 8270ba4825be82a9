/*
 * Shows a ground effect whose scale is driven by commands from its modifier. Begin plays the
 * effect sized from the config radius, picks a starting scale from the stack's maximum hitpoints
 * and resets the current scale to zero. Update then eases the parent transform toward a target
 * scale each frame. Refresh restarts the effect and End stops it, both through fxId, so fxId must
 * keep pointing at the looping effect.
 */
using UnityEngine;

namespace TalviNix
{
	public class HeroModifierEffect_Resurrect : ModifierEffect
	{
		#region Members
		public GameFxAssetReference effect;
		public GameFxAssetReference effectAura;
		
		public Transform fxTransformParent;

		public float lerpValue = 0.3f;

		private HeroModifierParams_Resurrect _config;
		int fxId;

		Coroutine _fxRoutine;

		private float _initialFxScale = 1;
		private float _currentFxScale = 1;
		private float _targetFxScale = 1;
		private GameFxManager.PlayFxData _fxBlastData;
		private Quaternion _startFxRot;


		#endregion
		#region Methods

		#region Engine Methods

		protected override void Begin()
		{
			base.Begin();
			_config = (HeroModifierParams_Resurrect)_parameters;
			
			var _fxData = new GameFxManager.PlayFxData(_modifierStack.Id,
			                                           transform.parent.position,
			                                           transform.parent.forward,
			                                           new Vector3(_config.radius * 1.72f, 1f, _config.radius * 1.72f));

			GameManagers.Fx.Play(FxTarget.Local, effect, _fxData, out fxId, fxTransformParent);

			// The start scale is Lerp(minRangeRatio, 1, maxHp / maxIdealHpPool). With 0.3, 1200
			// and 600 max hitpoints, t = 0.5 gives 0.65. Mathf.Lerp clamps t, so 1200 or more
			// gives 1.
			_initialFxScale = Mathf.Lerp(_config.minRangeRatio, 1f, _modifierStack.GetResource(ModifierStack.ModifiableParameters.MaxHitpoints) / _config.maxIdealHpPool);

			// Starting at zero while the target is the start scale makes Update grow the effect in
			// from nothing.
			_currentFxScale = 0f;
			_targetFxScale = _initialFxScale;

			_startFxRot = fxTransformParent.rotation;
			fxTransformParent.localScale = Vector3.one * _initialFxScale;
			_fxBlastData = new GameFxManager.PlayFxData(_modifierStack.Id, new Vector3[3]);
		}

		public override void Refresh()
		{
			base.Refresh();
			
			GameManagers.Fx.Stop(FxTarget.Local, fxId);
			var _fxData = new GameFxManager.PlayFxData(_modifierStack.Id,
			                                           transform.parent.position,
			                                           transform.parent.forward,
			                                           new Vector3(_config.radius * 1.72f, 1f, _config.radius * 1.72f));

			GameManagers.Fx.Play(FxTarget.Local, effect, _fxData, out fxId, fxTransformParent);
		}
		
		public override void End()
		{
			base.End();
			
			GameManagers.Fx.Stop(FxTarget.Local, fxId);
		}

		protected override void Update()
		{
			base.Update();

			// animate up
			_currentFxScale = Mathf.Lerp(_currentFxScale, _targetFxScale, lerpValue * Time.deltaTime);
			// Y stays 1 so only the ground footprint grows. Rotation is reset to the Begin value
			// so the effect does not turn with its parent.
			fxTransformParent.localScale = (Vector3.one * _currentFxScale).WithY(1f);
			fxTransformParent.rotation = _startFxRot;
		}

		public override void OnDataReceived(Modifier.CommandEventData data)
		{
			base.OnDataReceived(data);

			if (data.modifierCommandId == HeroModifier_Resurrect.c_ressFxScale)
			{
				if (!(data is Modifier.DamageModifierCommandData d))
				{
					return;
				}
			
				// The sender encodes scale in thousandths: a value of 500 sets the target to 0.5.
				_targetFxScale = d.damage/1000f;
				return;
			}
			
			if (data.modifierCommandId == HeroModifier_Resurrect.c_ressFxPlayExtra)
			{
				if (!(data is Modifier.DamageModifierCommandData d))
				{
					return;
				}

				// Blast size is thousandths times the diameter: 1000 with radius 4 gives 8 on
				// every axis.
				Vector3 finalScale = Vector3.one *  (d.damage / 1000f) *  _config.radius * 2;
				
				_fxBlastData.data[0] = transform.parent.position;
				_fxBlastData.data[1] = transform.parent.forward;
				_fxBlastData.data[2] = finalScale;
				
				// The blast gets its own handle so fxId keeps tracking the aura.
				GameManagers.Fx.Play(FxTarget.Local, effectAura, _fxBlastData, out int blastFxId, transform.parent);
			}
		}

		#endregion
		#endregion

	}
}
