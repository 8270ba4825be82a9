/*
 * Shows the in-match HUD and loading screen when this manager wakes and ties them to match state.
 * READY, COUNTDOWN, PLAY or WAIT fades the loading screen out over loadingFadeTime along
 * loadingFadeCurve, and END hides the HUD. The subscription is made and removed only when
 * GameManagers.Match exists.
 */
using TalviNix.Game;
using TalviNix.UI;
using UnityEngine;

namespace TalviNix {
	public class MatchMenuManager : MenuManager {
		#region Variables
		public AnimationCurve loadingFadeCurve;
		[Header("Loading")]
		public float loadingFadeTime = 3f;
		#endregion

		#region Installation
		protected override void Awake() {
			base.Awake();

			SimpleMenu<GameHUD>.Show();
			FadeMenu<LoadingScreenMenu>.Show();

			if(GameManagers.Match != null) {
				GameManagers.Match.OnStateChanged += OnGameStateChanged;
			}
		}
		#endregion

		#region Messages
		protected override void OnDestroy() {
			base.OnDestroy();

			if(GameManagers.Match != null) {
				GameManagers.Match.OnStateChanged -= OnGameStateChanged;
			}
		}

		protected virtual void OnGameStateChanged(MatchManager.State state) {
			switch(state) {
				case MatchManager.State.READY:
				case MatchManager.State.COUNTDOWN:
				case MatchManager.State.PLAY:
				case MatchManager.State.WAIT:
					FadeMenu<LoadingScreenMenu>.FadeOut(loadingFadeTime, loadingFadeCurve);
					break;
				case MatchManager.State.END:
					SimpleMenu<GameHUD>.Hide();
					break;
			}
		}
		#endregion
	}
}
