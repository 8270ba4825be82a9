/*
 * Drives a fill-image bar, hiding it when no change has been shown for a while unless alwaysShow
 * is set. UpdateLevel clamps the input and either starts a DelayedUpdate animation or sets the
 * fills directly and calls ToggleLifebar. ToggleLifebar cancels any pending show or hide job
 * before starting the next, so only one runs at a time. The _showing flag is set by Start and by
 * the show and hide routines, and Update reads it to decide whether to turn the bar toward the
 * camera.
 */
using System.Collections;
using TalviNix.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix {
	public class Lifebar : MonoBehaviour {
		[Header("Life Bar")] public Transform lifebarTr;
		public CanvasGroup cvsGroup;
		public Image lifeBar;
		public Image secondaryLifeBar;
		public bool alwaysShow;
		public bool faceCamera = true;

		[Header("Delay Properties")] public bool useDelay;

		public Image delayedLifebar;
		public Image secondaryDelayedLifeBar;
		public float delayTime;
		public float timeToDecrease;

		/// <summary>
		/// Last level applied by the non-delayed path. It starts at 1, so a first UpdateLevel(1)
		/// changes nothing.
		/// </summary>
		protected float _percentage = 1f;
		private bool _enabled = true;
		private Job _hideJob, _delayedLevelJob;
		/// <summary>
		/// Seconds the bar stays visible after a show before it fades out.
		/// </summary>
		private float _showTime = 3f;
		private bool _showing;
		private float _originalAlpha = 1f;

		public bool IsEnabled {
			get { return _enabled; }
			// Turning this off while the bar shows hides it at once: ToggleLifebar passes
			// !_enabled as the instant flag, so the fade is skipped.
			set {
				_enabled = value;
				if (!value && _showing)
					ToggleLifebar(false);
			}
		}

		private void Start() {
			if (cvsGroup) {
				// Remember the designer's alpha so that a show restores it instead of forcing 1.
				_originalAlpha = cvsGroup.alpha;
				_showing = alwaysShow;
				cvsGroup.alpha = _showing ? _originalAlpha : 0f;
			} else
				_showing = true;
		}

		private void Update() {
			if (_showing && faceCamera)
				LifebarFaceCam();
		}

		public void SetColor(Color col) {
			var images = GetComponentsInChildren<Image>();

			foreach (Image i in images)
				i.color = col;
		}

		/// <summary>
		/// A rising level eases both bars toward it, each step lerping from the current fill. A
		/// falling level drops the main bar at once, waits delayTime, then lets the delayed bar
		/// catch down. For example, going from 1.0 to 0.4 leaves a 0.6 trail that shrinks after the
		/// delay.
		/// </summary>
		private IEnumerator DelayedUpdate(float level) {
			if (level > lifeBar.fillAmount) {
				var t = 0f;
				while (t < timeToDecrease) {
					if (lifeBar == null)
						break;
					t += Time.deltaTime;
					yield return null;
					lifeBar.fillAmount = Mathf.Lerp(lifeBar.fillAmount, level, t / timeToDecrease);
					if (secondaryLifeBar)
						secondaryLifeBar.fillAmount = lifeBar.fillAmount;
					delayedLifebar.fillAmount = Mathf.Lerp(delayedLifebar.fillAmount, lifeBar.fillAmount, t / timeToDecrease);
					if (secondaryDelayedLifeBar)
						secondaryDelayedLifeBar.fillAmount = delayedLifebar.fillAmount;
				}
			}
			else {
				lifeBar.fillAmount = level;
				if (secondaryLifeBar)
					secondaryLifeBar.fillAmount = lifeBar.fillAmount;
				yield return new WaitForSeconds(delayTime);
				var t = 0f;
				while (t < timeToDecrease && delayedLifebar.fillAmount > lifeBar.fillAmount) {
					t += Time.deltaTime;
					yield return null;
					delayedLifebar.fillAmount = Mathf.Lerp(delayedLifebar.fillAmount, lifeBar.fillAmount, t / timeToDecrease);
					if (secondaryDelayedLifeBar)
						secondaryDelayedLifeBar.fillAmount = delayedLifebar.fillAmount;
				}

				// Snap to the final value, which also covers timeToDecrease <= 0, when the loop
				// never runs.
				delayedLifebar.fillAmount = lifeBar.fillAmount;
				if (secondaryDelayedLifeBar)
					secondaryDelayedLifeBar.fillAmount = delayedLifebar.fillAmount;
			}
		}

		public void UpdateLevel(float percentage) {
			percentage = Mathf.Clamp01(percentage);
			// This path neither stores _percentage nor changes visibility. Killing the previous
			// job keeps two animations from fighting over the fills.
			if (useDelay) {
				if (_delayedLevelJob != null)
					_delayedLevelJob.Kill();
				_delayedLevelJob = Job.Create(DelayedUpdate(percentage));
				return;
			}

			// An unchanged value returns early, so it neither re-shows the bar nor restarts its
			// hide timer.
			if (_percentage != percentage) {
				_percentage = percentage;
				if (_delayedLevelJob != null)
					_delayedLevelJob.Kill();

				SetUIValue(_percentage);

				if (alwaysShow) {
					return;
				}

				// At zero the bar hides. Any other change shows it and restarts the _showTime
				// countdown.
				if (percentage <= 0.0f) {
					if (_showing)
						ToggleLifebar(false);
				}
				else
					ToggleLifebar(true);
			}
		}

		protected virtual void SetUIValue(float percentage) {
			if (lifeBar)
				lifeBar.fillAmount = percentage;
			if (secondaryLifeBar)
				secondaryLifeBar.fillAmount = percentage;
		}

		protected virtual void ToggleLifebar(bool active) {
			// Killing the pending job stops an older show routine from hiding the bar after a
			// newer show.
			if (_hideJob != null)
				_hideJob.Kill();
			
			if (active) {
				if (IsEnabled)
					_hideJob = Job.Create(LifebarShowRoutine());
			}
			else
				_hideJob = Job.Create(LifebarHideRoutine(!_enabled));
		}

		protected virtual void LifebarFaceCam() {
			if (GameCamera.instance && lifebarTr)
				lifebarTr.forward = -GameCamera.instance.transform.forward;
		}

		/// <summary>
		/// _showing is set even without a canvas group, so camera-facing still runs.
		/// </summary>
		protected virtual IEnumerator LifebarShowRoutine() {
			_showing = true;
			if (!cvsGroup)
				yield break;
			cvsGroup.alpha = _originalAlpha;
			yield return new WaitForSeconds(_showTime);
			ToggleLifebar(false);
		}

		protected virtual IEnumerator LifebarHideRoutine(bool instant = false) {
			if (!cvsGroup)
				yield break;
			if (!instant) {
				var initialAlpha = cvsGroup.alpha;
				var fadeTime = 0.3f;
				var now = 0.0f;
				// Fades over 0.3 s; for example, after 0.15 s alpha is half of initialAlpha. The
				// do-while always spends at least one frame.
				do {
					cvsGroup.alpha = Mathf.Lerp(initialAlpha, 0f, now / fadeTime);
					now += Time.deltaTime;
					yield return null;
				} while (now < fadeTime);
			}

			cvsGroup.alpha = 0f;
			_showing = false;
		}

		/// <summary>
		/// Stop both jobs so they don't touch images after this object is gone.
		/// </summary>
		private void OnDestroy() {
			if (_hideJob != null)
				_hideJob.Kill();
			if (_delayedLevelJob != null)
				_delayedLevelJob.Kill();
		}
	}
}
