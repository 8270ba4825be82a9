
namespace TalviNix
{
    /// <summary>
    /// Weapons, allow characters to fight
    /// </summary>
    public class AvatarWeapon: AvatarItem
    {
        /// <summary>
        /// A multiplier on attack speed; 1 is normal speed. Subclasses may react in the setter.
        /// </summary>
        public virtual float AttackSpeed
        {
            get { return _attackSpeed; }
            set { _attackSpeed = value; }
        }
        protected float _attackSpeed = 1f;
    }
}
