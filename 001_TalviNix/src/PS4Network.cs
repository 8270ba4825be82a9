/*
 * Adds two public integer settings to the base network behaviour.
 */
namespace TalviNix
{
    public class PS4Network : PlatformNetwork
    {
        public int npParentalLevel;
        public int defaultAgeRating;
    } // PS4Network
} // TalviNix
