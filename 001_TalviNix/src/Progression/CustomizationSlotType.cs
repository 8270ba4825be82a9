/*
 * Enumerates customization slots, numbered from zero in the order listed.
 */
namespace TalviNix.Progression
{
    public enum CustomizationSlotType
    {
        		DEFAULT,
		COLORS,
		SHOULDERS,
		HELMET,
		WEAPONS,
		UPPER_ARM,
		BACK_FLAG,

		BOSS_COLOR,
		BOSS_COLOR_2,

		ALTERNATE_SKIN,
		BELT
		}
}
