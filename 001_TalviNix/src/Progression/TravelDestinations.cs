/*
 * Lists travel destinations, starting with NONE at zero, then realms, deities and Bossgard.
 */
namespace TalviNix.Progression
{
	public enum TravelDestinations
	{
		NONE,

		// Underworld
		JOTUNHEIM,

		// Valhalla
		VALHALLA,

		// Deities
		HEL,
		THOR,
		LOKI,
		FREYJA,
		ODIN,
		IDUN,

		BOSSGARD
	}
}
