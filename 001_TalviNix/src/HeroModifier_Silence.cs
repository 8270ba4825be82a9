/*
 * When the modifier is set up, plays the activation effect for everyone, parented to this
 * transform. On destroy it stops that effect by its handle, before the base teardown runs.
 */
using TalviNix.Utils;

using UnityEngine;

namespace TalviNix
{
	public class HeroModifier_Silence : Modifier
	{
		#region Members

		public GameFxAssetReference activation;
		private GameFxManager.PlayFxData _playFxData;
		private int fxId;

		#endregion

		#region Methods

		protected override void Awake()
		{
			base.Awake();

			_playFxData = GameFxManager.PlayFxData.c_Null;
		}

		public override void Setup(int id, ModifierStack avatarState)
		{
			base.Setup(id, avatarState);

			GameManagers.Fx.Play(FxTarget.Everyone, activation, _playFxData, out fxId, transform);
		}

		protected override void OnDestroy()
		{
			GameManagers.Fx.Stop(FxTarget.Everyone, fxId);
			
			base.OnDestroy();
		}

		#endregion	
	}
}
