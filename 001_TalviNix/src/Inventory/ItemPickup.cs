/*
 * A scene pickup that holds a DispatchItem and enables its collider after a delay. On Get, it adds
 * the item to a container, flies toward the container's owner and then destroys itself.
 */
using System.Collections;

namespace TalviNix.Inventory
{
	using UnityEngine;
	using TalviNix.Utils;

	//! This class represents a generic item that lives in the game scene and that can become an inventory item
	public class ItemPickup : MonoBehaviour
	{
        public const string c_Tag = "ItemPickup";

        public DispatchItem Item { get; private set; } // item to be given to player

		private Collider _pickupCollider;

		protected virtual void Awake()
		{
		    _pickupCollider = GetComponent<Collider>();
            // Starts disabled, so nothing can pick it up before Setup's delay ends; Awake needs a
            // Collider on the same object.
            _pickupCollider.enabled = false;
        } //! Awake

        public virtual void Setup(DispatchItem item, float activationDelay)
        {
            Item = item;
            StartCoroutine(_ActivateCollider(activationDelay));
        } //! Setup

		/// <summary>
		/// Setup must have run first so that Item is set; a null container does nothing.
		/// </summary>
		public virtual void Get(IItemContainer container)
		{
			if (container != null)
			{
                container.AddItems(Item.info, Item.quantity);
                // Disabling the collider prevents a second pickup during the animation.
                _pickupCollider.enabled = false;
                 StartCoroutine(_AnimatePickup(container));
            }
        } //! Get

        protected virtual IEnumerator _ActivateCollider(float delay)
        {
            yield return new WaitForSeconds(delay);

            _pickupCollider.enabled = true;
        } //! _ActivateCollider
        
        protected virtual IEnumerator _AnimatePickup(IItemContainer container)
        {
            var target = container.GetOwner();
            if (target)
            {
                var start = transform.position;
                var pos = start;
                var t = 0.0f;
                var startTime = Time.time;
                // t is the elapsed time in seconds and is used as the lerp factor, so after about
                // 0.3 s the pickup has covered only about 30% of the way to a point one unit above
                // the owner.
                while (t < 0.3f)
                {
                    var i = Curves.EvaluateWave(Curves.E_WAVE_TYPES.SIN, 0.0f, 2.0f, 0.0f, 2.0f, startTime);
                    pos = Vector3.Lerp(start, target.transform.position + Vector3.up, t) + Vector3.up * i;
                    transform.position = pos;
                    t += Time.deltaTime;
                    yield return null;
                }
            }
            // With no owner, the pickup is destroyed at once.
            Destroy(gameObject);
        } //! _AnimatePickup
	}
}
