/*
 * Editor-time component that finds the actor and geometry components placed under it; both
 * properties search again on every access.
 */
using UnityEngine;

namespace TalviNix
{
	[ExecuteInEditMode]
	public class ActorEditor : MonoBehaviour
	{
		[Space]
		public GameObject geometryPrefab;
		public GameObject serverActorPrefab;

		
		public ActorGeometry HeroGeometry
		{
			get
			{
				// GetComponentInChildren also checks this object itself and returns the first
				// match, or null.
				return GetComponentInChildren<ActorGeometry>();
			}
		}

		public Actor ServerActor
		{
			get
			{
				return GetComponentInChildren<Actor>();
			}
		}
	}
}
