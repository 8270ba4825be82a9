/*
 * On each enable, fires onSkippable when the match mode is an ICampaignMode whose CanSkip returns
 * true. Otherwise, including when the mode is not a campaign, it fires onUnskippable.
 */
using TalviNix.Game;
using TalviNix.Progression;
using UnityEngine;
using UnityEngine.Events;

namespace TalviNix.UI
{
    public class StorySkippableButtonHelper : MonoBehaviour
    {

        public UnityEvent onSkippable;

        public UnityEvent onUnskippable;

        private void OnEnable()
        {

            ICampaignMode mode = GameManagers.Match.Mode as ICampaignMode;
            if (mode != null && mode.CanSkip() == true)
            {
                onSkippable.Invoke();
            }
            else
            {
                onUnskippable.Invoke();
            }


        }

    }
}
