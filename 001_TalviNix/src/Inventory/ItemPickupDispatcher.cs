/*
 * Spawns loot as physical pickups that fly out from this object. _DispatchItems asks the table for
 * items, loads each item's pickup prefab, and for every loaded prefab _SpawnPickupItem picks a
 * landing point, attaches a curve motion and sets up the ItemPickup component. OnItemDispatched is
 * raised per item after spawning, including items whose pickup asset is empty, which are reported
 * but not spawned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using TalviNix.Types;

namespace TalviNix.Inventory
{
	public class ItemPickupDispatcher : ItemDispatcher
	{
		[FloatRange(0, 50f)]
		public RangedFloat spawnRadius = new RangedFloat(0, 10);
		[FloatRange(0, 50f)]
		public RangedFloat motionSpeed = new RangedFloat(10f, 20f);
		public float spawnAngle;
		public float extraHoverHeight = 3;
		public AnimationCurve verticalMotion;
		public LayerMask floorMask;

		private Transform _transform;

		protected override void Awake()
		{
			base.Awake();
			_transform = transform;
		}

		protected override void _DispatchItems(ItemDispatchTable table, IItemContainer container)
		{
			if(table == null)
			{
				return;
			}
			List<DispatchItem> dispatchItemList = table.Generate(container, OnItemFound);

			for(int i = 0; i < dispatchItemList.Count; i++)
			{
				DispatchItem item = dispatchItemList[i];

				if(item.info.pickupItem.IsEmpty)
				{
					_GeneratePickupItem(item, null);
				}
				else
				{
					// Spawning and the dispatch event run in the load callback, so they happen
					// only once the asset is delivered; the lambda captures this iteration's own
					// item variable.
					item.info.pickupItem.Load((Object assetObject) =>
					{
						_GeneratePickupItem(item, assetObject as GameObject);
					}, typeof(GameObject));
				}
			}
		}

		private void _GeneratePickupItem(DispatchItem item, GameObject pickupObject)
		{
			_SpawnPickupItem(item, pickupObject);

			if(OnItemDispatched != null)
			{
				OnItemDispatched(item);
			}
		}

		private void _SpawnPickupItem(DispatchItem item, GameObject pickupObject)
		{
			if(pickupObject != null)
			{
				// Calculate spawn position
				float min = spawnAngle != 0 ? -spawnAngle : 0;
				float max = spawnAngle != 0 ? spawnAngle : 360;
				// With spawnAngle 0 the yaw is random over 0 to 360 degrees, otherwise within plus
				// or minus spawnAngle of forward, e.g. 30 gives -30 to 30; the distance is a
				// random point between spawnRadius.min and spawnRadius.max.
				Vector3 spawnPosition = transform.position + Quaternion.Euler(0, UnityEngine.Random.Range(min, max), 0) * Vector3.forward
				                              * Mathf.Lerp(spawnRadius.min, spawnRadius.max, UnityEngine.Random.value);
				NavMeshHit navHit;
				// If the nav mesh blocks the straight path from here, the point is pulled back to
				// where the ray stopped, then snapped onto the floor layer by a vertical line cast
				// from 5 units above to 5 below.
				if (NavMesh.Raycast(transform.position, spawnPosition, out navHit, NavMesh.AllAreas))
					spawnPosition = navHit.position;
				if (Physics.Linecast(spawnPosition + Vector3.up * 5, spawnPosition - Vector3.up * 5, out var floorHit, floorMask))
					spawnPosition = floorHit.point;

				// We need to calculate the motion curve in world coordinates
				// Lets extend the height of this curve with our hover height extra
				spawnPosition += extraHoverHeight * Vector3.up;

				float distance = VectorMath.V3DeltaMagnitude(spawnPosition, transform.position);
				float speed = Mathf.Lerp(motionSpeed.min, motionSpeed.max, Random.value );
				// Flight time is distance over a random speed, e.g. 12 units at speed 15 gives 0.8
				// seconds; the same time drives Hover and ItemPickup.
				float time = distance / speed;

				var motionCurvePoints = new Vector3[]
				{
					transform.position,
					spawnPosition,
					new Vector3(time, 1)
				};

				GameObject pickupSpawn = Instantiate(pickupObject, transform.position, Quaternion.LookRotation((spawnPosition - transform.position).WithY(0)));
				VerticalCurveMotion vcm = pickupSpawn.AddComponent<VerticalCurveMotion>();
				vcm.motionCurve = new AnimationCurve();
				vcm.motionCurve.keys = verticalMotion.keys;
				vcm.Setup(motionCurvePoints);
				vcm.Play();

				Utils.Hover hoveringObject = pickupSpawn.GetComponentInChildren<Utils.Hover>();
				if (hoveringObject)
				{
					hoveringObject.Play(time);
				}

				ItemPickup pickupItemConfig = pickupSpawn.GetComponent<ItemPickup>();
				if (pickupItemConfig == null)
				{
					pickupItemConfig = pickupSpawn.AddComponent<ItemPickup>();
				}
				pickupItemConfig.Setup(item, time);
			}
		}
	}
}
