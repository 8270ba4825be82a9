/*
 * Visual side of the pickup generator: on death it hides the model, plays a local explosion effect
 * and turns off camera tracking, and Respawn undoes this.
 */
using UnityEngine;
using UnityEngine.AI;
using TalviNix.Assets;

namespace TalviNix {
	public class ArenaPickupGeneratorGeometry : MapObstacleGeometry {
		[Header("References")]
		public GameObject geometry;

		public GameFxAssetReference explosion;
		 
		private GameFxManager.PlayFxData _playFxData;

		protected override void Awake() {
			base.Awake();

			// One effect-data object with two vectors is reused for every explosion: slot 0 holds
			// the position and slot 1 the facing direction.
			_playFxData = new GameFxManager.PlayFxData(EntityId.Invalid, new Vector3[2]);

			camTrack = true;
		}

		public override void Die() {
			geometry.SetActive(false);

			_playFxData.data[0] = transform.position;
			_playFxData.data[1] = transform.forward;

			int fxId;
			// The played effect id is not kept.
			GameManagers.Fx.Play(FxTarget.Local, (int)explosion, _playFxData, out fxId, null);
			camTrack = false;
		}

		public override void Respawn() {
			geometry.SetActive(true);

			camTrack = true;
		}
	}
}
