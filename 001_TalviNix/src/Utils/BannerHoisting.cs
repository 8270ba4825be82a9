/*
 * Lists three banner heights, from uppest through lowest, numbered from zero.
 */
namespace TalviNix.Utils
{
    public enum BannerHoisting
    {
        UPPEST,
        MIDDLE,
        LOWEST
    }
}
