/*
 * Projectile that also plays a telegraph effect at its destination when launched and stops that
 * effect when the projectile stops.
 */
using UnityEngine;

namespace TalviNix
{
	public class ProjectileFx_PointMotionTelegraph : ProjectileFx
	{
		[Space]
		public GameFxAssetReference telegraphFx;

		/// <summary>
		/// Allocated on first play and reused, so its owner stays that of the first play.
		/// </summary>
		private GameFxManager.PlayFxData _teleFxData;

		private int _teleFxId;
		protected override void _OnPlay(GameFxManager.PlayFxData fxData)
		{
			base._OnPlay(fxData);

			if (_teleFxData == null)
				_teleFxData = new GameFxManager.PlayFxData(fxData.owner, new Vector3[3]);

			// Expects at least three data points and one data2 entry. data[2] becomes the
			// telegraph position, and data2[0].x scales it: 1.5 gives 1.5 * (2, 0, 2) + (0, 3, 0)
			// = (3, 3, 3).
			_teleFxData.data[0] = fxData.data[2];
			_teleFxData.data[1] = Vector3.forward;
			_teleFxData.data[2] = (fxData.data2[0].x * new Vector3(2, 0, 2)) + (Vector3.up * 3);

			GameManagers.Fx.Play(FxTarget.Local, (int)telegraphFx, _teleFxData, out _teleFxId);
		}

		/// <summary>
		/// Stops the telegraph using the id saved when it was played.
		/// </summary>
		protected override void _OnStop(GameFxManager.StopFxData fxData)
		{
			base._OnStop(fxData);
			GameManagers.Fx.Stop(FxTarget.Local, _teleFxId);
		}
	}
}
