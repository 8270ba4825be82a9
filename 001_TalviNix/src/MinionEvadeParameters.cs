/*
 * Evade asset type that reuses the minion motion fields unchanged under its own Create menu entry.
 */
using UnityEngine;
namespace TalviNix 
{
	using UnityEngine;
	
	[CreateAssetMenu(fileName = "MinionEvadeParmeters", menuName = "TalviNix/Config/Minions/MinionEvade")]
	public class MinionEvadeParameters : MinionMotionParameters
	{	
	}
}
