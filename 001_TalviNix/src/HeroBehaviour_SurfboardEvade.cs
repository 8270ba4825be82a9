/*
 * Changes the standard evade while the surfer's board ability is in use. The dash length is scaled
 * by dashTimeMultiplier, the forward and side curves become surfEvadeCurve, and surfer collision
 * is turned on for the local player until Stop. Without the ability every path falls back to the
 * base evade.
 */
using TalviNix.Assets;
using TalviNix.Utils;
using UnityEngine;

namespace TalviNix
{
	public class HeroBehaviour_SurfboardEvade : HeroBehaviour_Evade
	{
		[Header("Surfboard Evade")]
		[UnityEngine.Space]
		public AnimationCurve surfEvadeCurve;

		public DataAssetReference surfParams;

		private Vector3 _originalBoardLocalPos;
		private AbilityItemParams_Surfboard _itemParams;
		private SurferHeroGeometry _surferGeo;

		/// <summary>
		/// Scales only the value read; e.g. a base of 0.4 with a multiplier of 1.5 gives 0.6, while
		/// the setter stores the unscaled base value.
		/// </summary>
		public override float DashTime
		{
			get
			{
				if (!_surferGeo.AbilityUnderUse)
				{
					return base.DashTime;
				}
				else
				{
					return _itemParams.dashTimeMultiplier * base.DashTime;
				}
			}
			set
			{
				base.DashTime = value;
			}
		}

		private bool _surfCollision;

		public bool SurfCollision
		{
			get
			{
				return _surfCollision;
			}
			set
			{
				if (!_avatar.IsLocalPlayer)
					return;
				if (_surfCollision == value)
					return;

				_surfCollision = value;

				if (_surfCollision)
				{
					_avatar.AvatarState.PlayerCollision.Execute((int)PlayerCollisionSurfer.Command.surfActivate);
				}
				else
				{
					_avatar.AvatarState.PlayerCollision.Execute((int)PlayerCollisionSurfer.Command.surfDeactivate);
				}
			}
		}

		public bool BoardUp
		{
			get { return _surferGeo.BoardUp; }
		}

		public override void Setup(Avatar owner)
		{
			base.Setup(owner);

			if (owner.IsLocalPlayer)
			{
				_controller = HeroController.Get(owner.PlayerCharacter);
			}
			_surferGeo = owner.Geometry as SurferHeroGeometry;
			// Parameters come from the match's gadget table by surfParams, and the geometry must
			// be a SurferHeroGeometry, since later calls use both without checks.
			_itemParams = MatchMode.Parameters.GetHeroGadget(surfParams) as AbilityItemParams_Surfboard;
		}

		public override void Configure(PlayerParameters parameters)
		{
			base.Configure(parameters);
		}

		public override bool CanBeOverridenBy(int eventId)
		{
			switch ((HeroAvatar.AvatarEvent)eventId)
			{
				case HeroAvatar.AvatarEvent.Translate:
					// A translate may interrupt only while the board is down.
					return !BoardUp;
				default:
					return base.CanBeOverridenBy(eventId);
			}

		}

		public override void Play(IEventData data)
		{
			if (_surferGeo.AbilityUnderUse)
			{
				SurfCollision = true;
			}
			base.Play(data);
		}

		public override void Stop()
		{
			// Collision is cleared before base.Stop even when the board was not in use; the
			// setter's guard sends no command if collision was never turned on.
			SurfCollision = false;

			base.Stop();
		}

		protected override AnimationCurve _GetForwardCurve()
		{
			if (!_surferGeo.AbilityUnderUse)
			{
				return base._GetForwardCurve();
			}
			return surfEvadeCurve;
		}

		protected override AnimationCurve _GetSideCurve()
		{
			if (!_surferGeo.AbilityUnderUse)
			{
				return base._GetSideCurve();
			}
			return surfEvadeCurve;
		}
	}

}
