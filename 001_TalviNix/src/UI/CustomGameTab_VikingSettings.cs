/*
 * Gives the custom-game hero tab four sliders (life count, ability cooldown, rage gain and hit
 * points) that edit serialised custom parameters. Setup scans the shared serialised parameter list
 * once, wraps the life-count field and each hero-hosted field whose tag matches, and chains every
 * wrapper's Apply, Reset and Revert into three multicast delegates. Slider callbacks write into
 * the wrappers, with rage and hit points treated as multipliers of each parameter's original
 * value. OnResetTab and OnCloseParentMenu fire those delegates and then redraw the sliders from
 * the first wrapper in each list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TalviNix.CustomParameters;

using Object = UnityEngine.Object;

namespace TalviNix.UI
{
	public class CustomGameTab_VikingSettings : CustomGameMenuTab
	{
		/// <summary>
		/// A parameter counts as a hero parameter when its HostNameTag contains this text; the
		/// other tags must equal FieldNameTag exactly.
		/// </summary>
		public string containerCommonTag = "Hero";
		public string heroLivesTag       = "HeroLivesCount";
		public readonly string abilityCdTag       = "HeroAbilityCd";
		public readonly string heroRageTag        = "HeroAtkRage";
		public readonly string heroHeavyRageTag   = "HeroHeavyAtkRage";
		public readonly string heroHpTag          = "HitPoints";

		[Header("Lifepool Slider")]
		public Slider lifepoolSlider;
		public Text lifepoolText;

		[Header("Ability Slider")]
		public Slider abilityCdSlider;
		public Text abilityText;

		[Header("Rage Slider")]
		public Slider rageBuildupSlider;
		public Text rageText;

		[Header("Hitpoints Slider")]
		public Slider hitpointsSlider;
		public Text hitPoints;

		private bool _tabSetup;

		private ParamIntVar _lifecountParam;

		private List<ParamFloatVar> _abilityParams;
		private List<ParamFloatVar> _rageParams;
		private List<ParamFloatVar> _heavyRageParams;
		private List<ParamFloatVar> _hpParams;

		/// <summary>
		/// Each wrapper made in Setup adds its methods here, so one Invoke applies, resets or
		/// reverts all of them together.
		/// </summary>
		private Action _OnApply;
		private Action _OnReset;
		private Action _OnRevert;

		public override void Setup(int tabIdx)
		{
			base.Setup(tabIdx);

			if(!_tabSetup)
			{
				_abilityParams    = new List<ParamFloatVar>();
				_rageParams       = new List<ParamFloatVar>();
				_heavyRageParams  = new List<ParamFloatVar>();
				_hpParams         = new List<ParamFloatVar>();

				for(int i = 0, max = GameManagers.CustomParams.SerialisedModifiables.Count; i < max; ++i)
				{
					var param = GameManagers.CustomParams.SerialisedModifiables[i];

					// Only the first life-count match is wrapped, and its host tag is not checked.
					if(_lifecountParam == null && param.FieldNameTag.Equals(heroLivesTag))
					{
						_lifecountParam = new ParamIntVar((SerialisedModifiableInt)param);

						_OnApply  += _lifecountParam.Apply;
						_OnReset  += _lifecountParam.Reset;
						_OnRevert += _lifecountParam.Revert;
					}

					// Contains, not Equals, so any host tag that includes the common tag counts.
					if(param.HostNameTag.Contains(containerCommonTag))
					{
						ParamFloatVar paramVar = null;

						if(param.FieldNameTag.Equals(abilityCdTag))
						{
							paramVar = new ParamFloatVar((SerialisedModifiableFloat)param);
							_abilityParams.Add(paramVar);
						}
						else if(param.FieldNameTag.Equals(heroRageTag))
						{
							paramVar = new ParamFloatVar((SerialisedModifiableFloat)param);
							_rageParams.Add(paramVar);
						}
						else if(param.FieldNameTag.Equals(heroHeavyRageTag))
						{
							paramVar = new ParamFloatVar((SerialisedModifiableFloat)param);
							_heavyRageParams.Add(paramVar);
						}
						else if(param.FieldNameTag.Equals(heroHpTag))
						{
							paramVar = new ParamFloatVar((SerialisedModifiableFloat)param);
							_hpParams.Add(paramVar);
						}

						if(paramVar != null)
						{
							_OnApply  += paramVar.Apply;
							_OnReset  += paramVar.Reset;
							_OnRevert += paramVar.Revert;
						}
					}
				}

				// Drawn before the listeners are attached, so these first slider assignments do
				// not write back into the parameters.
				UpdateSliderVisuals();

				lifepoolSlider.onValueChanged.AddListener(OnLifepoolValue);
				abilityCdSlider.onValueChanged.AddListener(OnAbilityCdValue);
				rageBuildupSlider.onValueChanged.AddListener(OnHeroRageValue);
				hitpointsSlider.onValueChanged.AddListener(OnHitPointsValue);

				_tabSetup = true;
			}
		}

		private void UpdateSliderVisuals()
		{
			// Reads the first wrapper of each list, so each list needs at least one entry. The
			// rage slider shows the heavy-rage ratio: Value 15 over OriginalValue 10 gives 1.5,
			// shown as "1.5 x".
			lifepoolSlider.value    = _lifecountParam.Value;
			abilityCdSlider.value   = _abilityParams[0].Value;
			rageBuildupSlider.value = _heavyRageParams[0].Value / _heavyRageParams[0].OriginalValue;
			hitpointsSlider.value   = _hpParams[0].Value / _hpParams[0].OriginalValue;

			abilityText.text   = $"{abilityCdSlider.value}";
			rageText.text      = $"{rageBuildupSlider.value.ToString("0.0 x")}";
			lifepoolText.text  = $"{(int)lifepoolSlider.value}";
			hitPoints.text     = $"{hitpointsSlider.value.ToString("0.0 x")}";
		}

		public override void OnResetTab()
		{
			base.OnResetTab();

			// Every wrapper is reverted in one call before the sliders are redrawn.
			_OnRevert?.Invoke();

			UpdateSliderVisuals();
		}

		public override void OnCloseParentMenu(bool discardChanges)
		{
			base.OnCloseParentMenu(discardChanges);

			if(discardChanges)
			{
				_OnReset?.Invoke();
			}
			else
			{
				_OnApply?.Invoke();
			}
			// Redrawn in both cases so the sliders match the reset or applied values.
			UpdateSliderVisuals();
		}

		private void OnLifepoolValue(float value)
		{
			// The slider's float is truncated to a whole life count.
			_lifecountParam.Value = (int)value;

			lifepoolText.text = $"{(int)value}";
		}

		private void OnAbilityCdValue(float value)
		{
			for(int i = 0; i < _abilityParams.Count; ++i)
			{
				// Cooldown is absolute, not a multiplier: 4.7 is stored as 4 in every ability
				// parameter.
				_abilityParams[i].Value = (int)value;
			}

			abilityText.text = $"{value.ToString("0")}";
		}

		private void OnHeroRageValue(float value)
		{
			// One slider scales both light and heavy rage, each from its own original: 2.0 turns
			// originals of 5 and 10 into 10 and 20.
			for(int i = 0; i < _rageParams.Count; ++i)
			{
				_rageParams[i].Value = value * _rageParams[i].OriginalValue;
			}

			for(int i = 0; i < _heavyRageParams.Count; ++i)
			{
				_heavyRageParams[i].Value = value * _heavyRageParams[i].OriginalValue;
			}

			rageText.text = $"{value.ToString("0.0 x")}";
		}

		private void OnHitPointsValue(float value)
		{
			for(int i = 0; i < _hpParams.Count; ++i)
			{
				// Each hit-point parameter is scaled from its own original value.
				_hpParams[i].Value = value * _hpParams[i].OriginalValue;
			}

			hitPoints.text = $"{value.ToString("0.0 x")}";
		}
	}
}
