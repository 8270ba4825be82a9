/*
 * Pooled projectile effect that flies in a straight line until told to stop and then returns
 * itself to the pool. PlayFx places and aims the object from its two data vectors and starts
 * _FxRoutine. That routine moves the object forward each frame until StopFx sets _stop. It then
 * stops particle emission and waits for the trail to fade. Finally it deactivates the object and
 * marks it available through IPoolable.
 */
using UnityEngine;

namespace TalviNix {
	public class HeroRangedBulletFx : MonoBehaviour, IGameFx, IPoolable {
		public GameObject bulletObject;
		public TrailRenderer trail;
		public ParticleSystem particleSys;

		private bool _available = false;
		private Transform _transform;
		private bool _stop = false;

		/// <summary>
		/// Returns -1 from every instance.
		/// </summary>
		public float AliveTimeOverride { get { return -1; } }

		// ---[ Enity Specific ]--------------------------------------

		void Awake() {
			if (_transform == null)
				_transform = this.transform;
		}

		// ---[ IGameFx Interface ]--------------------------------------

		bool IGameFx.PlayFx(GameFxManager.PlayFxData fxData) {
			// data[0] is the start position. data[1] gives the facing direction, and its length
			// sets the speed used in _FxRoutine.
			_transform.position = fxData.data[0];
			_transform.rotation = Quaternion.LookRotation(fxData.data[1]);
			_transform.gameObject.SetActive(true);
			StartCoroutine(_FxRoutine(fxData.data[0], fxData.data[1]));
			return true;
		}

		bool IGameFx.StopFx(GameFxManager.StopFxData fxData) {
			// A stop is recorded only while _available is false, that is, while a flight is in
			// progress.
			if (!_available)
				_stop = true;
			return true;
		}

		bool IGameFx.Command(GameFxManager.CommandFxData data) {
			return true;
		}

		// ---[ IPoolable Interface ]--------------------------------------

		bool IPoolable.IsAvailable() { return _available; }

		// ---[ Instanced  ]---------------------------------------------

		System.Collections.IEnumerator _FxRoutine(Vector3 pos, Vector3 vel) {
			_available = false;
			
			// For example, data[1] = (0, 0, 20) gives a speed of 20, so the bullet moves 20 units
			// per second along its forward axis.
			var speed = vel.magnitude;
			
			// Clearing the trail first keeps the last flight's trail from drawing a streak to the
			// new start position.
			trail.Clear();
			if (particleSys) particleSys.Play(true);
			
			do {
				yield return null;
				_transform.position = _transform.position + _transform.forward * speed * Time.deltaTime;
			}
			while (!_stop);
			// Reset here so the next flight does not end on its first frame.
			_stop = false;
			
			if (particleSys) particleSys.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			// Waits out the trail's lifetime, plus a small margin, so the trail fades fully before
			// the object is hidden.
			yield return new WaitForSeconds(trail.time + 0.01f);
			
			_transform.gameObject.SetActive(false);
			_available = true;
		}
	}
}
