/*
 * Gives two pop directions, forward and backward, numbered from zero.
 */
namespace TalviNix.Utils
{
	public enum PopDirection
	{
		FORWARD, BACKWARD
	}
}
