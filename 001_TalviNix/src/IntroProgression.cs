/*
 * Writes chapterIndex as the campaign's current chapter in two cases. The first is when a
 * CanvasCutsceneSequence on the same object reports a selected option. The second, with
 * triggerOnMatchEnd, is when the match reaches END with the configured result.
 */
using UnityEngine;

namespace TalviNix
{
    public class IntroProgression : MonoBehaviour
	{
        public int chapterIndex = 0;
        public bool triggerOnMatchEnd = false;
        public MatchMode.MatchResult triggerResult;

        private void Awake()
        {
            var sequence = GetComponent<CanvasCutsceneSequence>();
            if (sequence)
            {
                sequence.OnSelectOption += _OnSequenceSelection;
            }

            if (triggerOnMatchEnd)
            {
                // The same flag gates the unsubscription in OnDestroy, so both must see the same
                // value.
                GameManagers.Match.OnStateChanged += _CheckMatchResult;
            }
        }

        private void OnDestroy()
        {
            if (triggerOnMatchEnd)
            {
                GameManagers.Match.OnStateChanged -= _CheckMatchResult;
            }
        }

        private void _OnSequenceSelection(int option)
        {
            // Any option index saves the same chapter.
            _SaveProgression();            
        }

        private void _SaveProgression()
        {
            GameManagers.Progression.Campaign.CurrentChapter = chapterIndex;
        }

        private void _CheckMatchResult(MatchManager.State state)
        {
            // Every state other than END is ignored, so the result is only compared once the match
            // has ended.
            if(state != MatchManager.State.END)
            {
                return;
            }

            if(GameManagers.Match.Mode.Result == triggerResult)
            {
                _SaveProgression();
            }
        }
    }
}
