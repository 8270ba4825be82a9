/*
 * Subscribes to match state changes on Awake and unsubscribes on destroy. When the match reaches
 * END and the mode's result equals the configured one, it calls Run.
 */
using UnityEngine;
using TalviNix.Gameplay;

namespace TalviNix
{
	public class MatchEndInitiator : ActionInitiator
	{
		public MatchMode.MatchResult triggerResult;

		void Awake()
		{
			GameManagers.Match.OnStateChanged += _CheckMatchResult;
		}

        void OnDestroy()
		{
			if (GameManagers.Match != null)
			{
				GameManagers.Match.OnStateChanged -= _CheckMatchResult;
			}
		}

		void _CheckMatchResult(MatchManager.State state)
		{
			if (state != MatchManager.State.END)
			{
				return;
			}
			if (GameManagers.Match.Mode.Result == triggerResult)
			{
				Run();
			}
		}
	}
}
