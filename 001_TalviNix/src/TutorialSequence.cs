/*
 * Runs a tutorial as an ordered list of steps: Play waits for CanStart, applies HUD filters,
 * spawns the listed characters and waits until they are ready, applies character modifiers, then
 * plays steps. Update polls the current step and advances when it stops playing, either to a
 * pending NextStepIndex jump (as a failed step requests) or to the following step. Running past
 * the last step, or calling Stop, stops the active step, terminates modifiers and stops scene
 * actors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class TutorialSequence : GameSequence
    {
        public PlayerFaction faction;
        public string titleId;
        public SequenceCharacter[] characters;
        public TutorialStep[] steps;
        
        [Serializable]
        public class SequenceCharacter
        {
            public string     name;
            public SpawnPoint spawnPoint;
        }
        
        protected int _currentStepIdx;
        /// <summary>
        /// -1 means no jump is pending, so the step after the current one plays next.
        /// </summary>
        public    int _nextStepIdx;

        public int NextStepIndex
        {
            set
            {
                // Out-of-range values clear the jump: with 5 steps, 5 or -2 both become -1 and
                // play continues with the following step.
                if (value >= 0 && value < steps.Length)
                {
                    _nextStepIdx = value;
                }
                else
                {
                    _nextStepIdx = -1;
                }
            }
        }

        public bool CanStart { get; set; }
        
        public override void Awake()
        {
            base.Awake();

            CanStart = true;
            
            _currentStepIdx = -1;
            _nextStepIdx = -1;

            // Steps use their sequence for its titleId and to request jumps.
            for (int i = 0; i < steps.Length; ++i)
            {
                steps[i].parentSequence = this;
            }
        }

        public override void Play()
        {
            base.Play();
            
            // When the parent chain is starting, the match state is left alone; otherwise the
            // match is put into WAIT first. The negated flag is also passed to JoinCharacters.
            bool inOrder =  ParentChain.IsStarting;
            if (!inOrder)
            {
                GameManagers.Match.SetState(MatchManager.State.WAIT);
            }
            
            StartCoroutine(_Play(inOrder));
        }
        
        public override void Stop()
        {
            base.Stop();

            // The bounds check is needed because the index is -1 before the first step and equals
            // steps.Length once the sequence has run off the end.
            if (_currentStepIdx >= 0 && _currentStepIdx < steps.Length && steps[_currentStepIdx].IsPlaying())
            {
                steps[_currentStepIdx].Stop();
            }
            
            _currentStepIdx = -1;
            _nextStepIdx = -1;

            TutorialCharacterModifier[] characterModifiers = GetComponents<TutorialCharacterModifier>();
            foreach (TutorialCharacterModifier characterModifier in characterModifiers)
            {
                characterModifier.Terminate();
            }
            
            GameManagers.Actors.StopSceneActors();
        }

        void Update()
        {
            if (!_playing)
            {
                return;
            }
        
            // The index stays -1 until _Play finishes setup, so no step is advanced early; after
            // that, a step clearing its playing flag triggers the advance.
            if (_currentStepIdx != -1 && !steps[_currentStepIdx].IsPlaying())
            {
                _PlayNextStep();
            }
        }

        IEnumerator _Play(bool inOrder)
        {
            yield return new WaitUntil(() => CanStart);
            
            HudFilter filter = GetComponent<HudFilter>();
            if (filter)
            {
                filter.Apply();
            }

            TutorialCharacters tc = GameManagers.Match.Mode.GetComponent<TutorialCharacters>();
            for (int i = 0; i < characters.Length; ++i)
            {
                tc.UseCharacter(characters[i].name, characters[i].spawnPoint);
            }
            tc.JoinCharacters(!inOrder, true, true);
            yield return new WaitUntil(() => tc.CharactersReady);
            // One extra frame passes after the characters report ready, before modifiers are
            // applied.
            yield return null;
            
            TutorialCharacterModifier[] characterModifiers = GetComponents<TutorialCharacterModifier>();
            foreach (TutorialCharacterModifier characterModifier in characterModifiers)
            {
                characterModifier.Apply();
            }

            HeroHudFilter heroFilter = GetComponent<HeroHudFilter>();
            if (heroFilter != null)
            {
                heroFilter.Apply();
            }
            
            // Reset so that _PlayNextStep increments from -1 to step 0.
            _currentStepIdx = -1;
            _nextStepIdx = -1;
            _PlayNextStep();
        }

        void _PlayNextStep()
        {
            // A pending jump wins over incrementing and is consumed: with current 3 and jump 1
            // queued, step 1 plays and the jump clears; with none queued, step 4 plays.
            if (_nextStepIdx != -1)
            {
                _currentStepIdx = _nextStepIdx;
                _nextStepIdx = -1;
            }
            else
            {
                _currentStepIdx++;
            }
            
            if (_currentStepIdx < steps.Length)
            {
                steps[_currentStepIdx].Play();
            }
            else
            {
                // Past the last step the whole sequence stops.
                Stop();
            }
        }
    }
}
