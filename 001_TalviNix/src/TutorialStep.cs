/*
 * Plays one tutorial step as a coroutine: waits introDelay, optionally shows the tutorial panel,
 * applies object and input filters, configures named bots, then hands objectives to the panel one
 * at a time until each finishes. A failed objective shows its failure message and asks the parent
 * sequence to jump to the condition's restart step; otherwise the step waits for the Next button
 * or outroDelay. The match enters PLAY when the step starts and WAIT when it ends, and the
 * sequence advances once IsPlaying turns false.
 */
using System;
using System.Collections;
using TalviNix.UI;
using TalviNix.Utils;
using TMPro;
using UnityEngine;

namespace TalviNix
{
    public class TutorialStep : MonoBehaviour
    {
        [Serializable]
        public class BotConfiguration
        {
            public AIAgentConfigurator configurator;
            public string botName;
        }
        
        [Header("Timing")] 
        public float introDelay;
        public float outroDelay;

        [Header("UI")] 
        public Vector2 customPosition = Vector2.zero;
        public GameObject customContent;
        public string panelTextId;
        /// <summary>
        /// Shows a Next button and waits until the panel reports it can close, in place of
        /// outroDelay.
        /// </summary>
        public bool waitForNext;
        
        [Header("Objectives")] 
        public PlayerObjective[] objectives;

        [Header("AI")] 
        public BotConfiguration[] botConfigs;
        
        /// <summary>
        /// Assigned by the owning TutorialSequence in its Awake.
        /// </summary>
        [HideInInspector] 
        public TutorialSequence parentSequence;
        
        protected bool _playing;
        
        public virtual void Play()
        {
            // A second Play while the step is running is ignored.
            if (_playing)
            {
                return;
            }
            
            GameManagers.Match.SetState(MatchManager.State.PLAY);
            
            _playing = true;

            StartCoroutine(_PlayRoutine());
        }

        public virtual void Stop()
        {
            // Halts any wait inside the routine before panel and state are reset.
            StopAllCoroutines();
            
            if (Menu<TutorialPanel>.Instance != null && Menu<TutorialPanel>.Instance.IsActive)
            {
                FadeMenu<TutorialPanel>.Hide();
            }

            _Stop();

            // Detaches objectives from the panel and player so they hold no references after the
            // step.
            for (int i = 0; i < objectives.Length; ++i)
            {
                objectives[i].container = null;
                objectives[i].Player = null;
            }
        }

        public bool IsPlaying()
        {
            return _playing;
        }

        void _Stop()
        {
            _playing = false;
            
            GameManagers.Match.SetState(MatchManager.State.WAIT);
        }
        
        IEnumerator _PlayRoutine()
        {
            yield return new WaitForSeconds(introDelay);
            
            // The panel appears when there are objectives, a text id, a Next wait or custom
            // content; with none of these the step runs without UI.
            bool showPanel = objectives.Length != 0 || !string.IsNullOrEmpty(panelTextId) || waitForNext || customContent != null;
            if (showPanel)
            {
                TutorialPanel.Show(parentSequence.titleId, panelTextId, customPosition);
                if (customContent)
                {
                    Menu<TutorialPanel>.Instance.AddContent(customContent);
                }
            }

            GameObjectsFilter filter = GetComponent<GameObjectsFilter>();
            if (filter)
            {
                filter.Apply();
            }

            TutorialCharacters tutorialCharacters = GameManagers.Match.Mode.GetComponent<TutorialCharacters>();
            
            for (int i = 0; i < botConfigs.Length; ++i)
            {
                IGameRoomPlayer player = tutorialCharacters.GetPlayer(botConfigs[i].botName);
                // Named players that are missing or not bots are skipped.
                if (player != null && player.IsBot())
                {
                    AIAgent agent = AIAgent.Get(player);
                    if (agent)
                    {
                        botConfigs[i].configurator.Configure(agent);
                    }
                }
            }

            // The local non-bot player; if none is found, objectives are skipped.
            IGameRoomPlayer tutorialPlayer = GameManagers.Room.FindLocalPlayer(p => !p.IsBot());
            
            InputFilter inputFilter = GetComponent<InputFilter>();
            if (inputFilter)
            {
                inputFilter.Apply(tutorialPlayer);
            }
            
            TutorialObjectiveCondition failCondition = null;
            
            if (objectives != null && objectives.Length > 0 && tutorialPlayer != null)
            { 
                for (int i = 0; i < objectives.Length; ++i)
                {
                    objectives[i].container = Menu<TutorialPanel>.Instance.objectives;
                    objectives[i].Player = tutorialPlayer;

                    // Objectives run one after another; i does not change while this wait runs, so
                    // the lambda checks the current objective.
                    yield return new WaitUntil(() => objectives[i].IsFinished);

                    // The first failure ends the loop, so later objectives never start.
                    if (objectives[i].IsFailed)
                    {
                        failCondition = objectives[i].FailCondition as TutorialObjectiveCondition;
                        break;
                    }
                }
            }

            // The failure message replaces the panel text, and showPanel is forced so the panel
            // fades out even if it was not shown at the start.
            if (failCondition)
            {
                TutorialPanel.Show(parentSequence.titleId, failCondition.failMessageId, customPosition);
                yield return new WaitForSeconds(failCondition.failMessageTime);
                showPanel = true;
            }
            else if (waitForNext)
            {
                Menu<TutorialPanel>.Instance.ShowNextButton();
                yield return new WaitUntil(() => Menu<TutorialPanel>.Instance.CanClose());
            }
            else
            {
                yield return new WaitForSeconds(outroDelay);
            }

            if (showPanel)
            {
                FadeMenu<TutorialPanel>.FadeOut();
            }

            // Clearing the playing flag here is the signal that TutorialSequence.Update polls.
            _Stop();

            // Set in the same frame as _Stop, before the sequence's Update can see the step ended,
            // so the jump is in place when it advances; an out-of-range restart index falls back
            // to the following step.
            if (failCondition)
            {
                parentSequence.NextStepIndex = failCondition.restartStepIndex;
            }
        }
    }
}
