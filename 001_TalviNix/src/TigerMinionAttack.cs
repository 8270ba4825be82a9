using UnityEngine;

namespace TalviNix
{
    //---------------------------------------------------------------------------------------------------
	public class TigerMinionAttack : PlayerOwnedMeleeMinionAttack
    {
	}
}
