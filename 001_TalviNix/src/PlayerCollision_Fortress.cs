/*
 * Maps the collider switch directly onto the damage receivers' active flag.
 */
namespace TalviNix
{
    public class PlayerCollision_Fortress : PlayerCollision
	{
		public override bool CollidersActive
		{
			get { return DmgReceiversActive; }
			set { DmgReceiversActive = value; }
		}
	}
}
