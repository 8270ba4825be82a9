/*
 * Base for one minion attack. Initialize caches the controller, parameters and minion transform
 * and works out the damage, while subclasses fill in Play, Hit, Stop and Clear.
 */
using UnityEngine;
using TalviNix.Assets;

namespace TalviNix {
	public class MinionAttackBehaviour : MonoBehaviour {
		public int id;
		public int motionId = -1;
		public DataAssetReference parameters;

		public bool CanStart { get; set; }

		protected MinionAttackController _attackController;
		protected MinionAttackParameters _parameters;
		protected Transform _minionTransform;

		protected float _damage;
		private const string c_damageParameterName = "attackDamage";

		public virtual void Initialize(MinionAttackController controller) {
			this._attackController = controller;
			this._parameters = MatchMode.Parameters.GetMinionAttack(this.parameters.name);
			this._minionTransform = this._attackController.Minion.transform;
			if(this._parameters) {
				// A per-minion override is read under attackDamage followed by the id, for example
				// attackDamage2 for id 2, falling back to the parameters' damage. Without
				// parameters, _damage stays 0.
				string damageParameterName = string.Format("{0}{1}", MinionAttackBehaviour.c_damageParameterName, this.id);
				this._damage = this._attackController.Minion.ParameterContainer.GetValue<float>(damageParameterName, this._parameters.damage);
			}
		}

		public virtual void Clear() {
		}

		public virtual void Hit() {
		}

		public virtual void Play() {
		}

		public virtual void Stop() {
			this.CanStart = false;
		}

		protected virtual void Start() {
		}
	}
}
