/*
 * Optional piece instantiated under the boss controller: Setup applies its drag override to the
 * controller's rigidbody, and ToggleColliders switches every collider in its hierarchy, cached on
 * first access.
 */
using UnityEngine;
using Rewired;

namespace TalviNix
{
	/// <summary>
	/// Optional add-on set up by the boss controller.
	/// </summary>
	public class BossControllerAddon : MonoBehaviour
	{
		public float dragOverride = 1f;

		private Collider[] _colliders;
		public Collider[] Colliders
		{
			get {
				if (_colliders == null)
				{
					_colliders = GetComponentsInChildren<Collider>();
				}
				return _colliders;
			}
		}

		public void ToggleColliders(bool active)
		{
			foreach (Collider col in this.Colliders)
			{
				col.enabled = active;
			}
		}

		public virtual void Setup(BossController controller)
		{
			controller.MyRigidbody.drag = dragOverride;
		}
	}
}
