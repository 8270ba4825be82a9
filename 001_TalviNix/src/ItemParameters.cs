/*
 * Empty subclass of ModifiableParameterObject that HeroWeaponParams derives from; it adds no
 * members.
 */
namespace TalviNix
{
    public class ItemParameters : ModifiableParameterObject
	{
		
	}
}
