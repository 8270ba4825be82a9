/*
 * Exposes an ammo count and the collection of held projectile transforms.
 */
namespace TalviNix.Utils
{
    public interface IAmmoHolder
    {
        TransformsCollection HeldProjectiles { get; set; }
        int Ammo { get; set; }

    }
}
