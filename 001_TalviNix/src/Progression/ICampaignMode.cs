/*
 * Declares campaign controls: checking whether skipping is allowed, skipping the intro, and
 * resetting the campaign.
 */
namespace TalviNix.Progression
{
    public interface ICampaignMode
    {
        bool CanSkip();
        void SkipIntro();
        void ResetCampaign();
    }
}
