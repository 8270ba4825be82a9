/*
 * Asset that keys spawn rules and spawners; GetRandomObject supplies the prefab.
 */
using UnityEngine;
namespace TalviNix
{
	[CreateAssetMenu(fileName = "InteractionType", menuName = "TalviNix/Config/Survival/InteractionType")]
	public class InteractionType : PrefabsList
	{
	}
}
