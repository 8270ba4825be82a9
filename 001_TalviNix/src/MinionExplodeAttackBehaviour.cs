/*
 * Makes the minion self-destruct. Play starts a single countdown of the parameters' duration,
 * guarded by _attacking. If by then the attack was not stopped and the minion still lives, a
 * damage prefab is spawned for one physics step and the minion is marked Destroyed.
 */
using UnityEngine;
using System.Collections;

namespace TalviNix {
	public class MinionExplodeAttackBehaviour : MinionAttackBehaviour {

		public GameObject damagePrefab;

		private bool _attacking;

		public override void Play() {
			base.Play();
			if(this._attacking) {
				return;
			}
			this.StartCoroutine(this._Explode(this._parameters.duration));
		}

		public override void Stop() {
			base.Stop();
			this._attacking = false;
			this.StopAllCoroutines();
		}

		private IEnumerator _Explode(float time) {
			this._attacking = true;
			float startTime = Time.time;

			yield return new WaitWhile(() => (this._attacking && (Time.time - startTime < time)));

			if(this._attacking && (this._attackController.Minion.HitPoints > 0f)) {
				this._attackController.Minion.AttackPhase = MinionAttack.c_FinishAttack;

				if(this.damagePrefab) {
					GameObject dmgPrefab = GameObject.Instantiate(this.damagePrefab, this.transform);
					DamageTrigger dmgTrigger = dmgPrefab.GetComponent<DamageTrigger>();
					if(dmgTrigger) {
						dmgTrigger.Owner = EntityId.Invalid;
						dmgTrigger.TeamId = this._attackController.Minion.AttackTarget.GetTeamId();
						dmgTrigger.damageType = DamageType.Minion;
						dmgTrigger.damage = (int)this._damage;
						dmgTrigger.rage = 0;
					}
					// Waiting one fixed step gives the physics pass a chance to report contacts
					// with the trigger before it is destroyed.
					yield return new WaitForFixedUpdate();
					UnityEngine.Object.Destroy(dmgPrefab);
				}
				this._attackController.Minion.State = Actor.States.Destroyed;
			}
			this._attacking = false;
		}
	}
}
