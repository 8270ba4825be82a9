/*
 * Fills a fading loading screen on each activation. Content from VideoManager comes first, then
 * the selected map's loading image and labels, and FadeIn skips both. The menu also listens for
 * match state changes, so a RESET drops the inherited pending action.
 */
using TalviNix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix
{
	public class LoadingScreenMenu : FadeMenu<LoadingScreenMenu>
	{
		public Image image;
		public Text text;

		/// <summary>
		/// Set by FadeIn and cleared by the next OnActivate, so it affects only that one
		/// activation.
		/// </summary>
		public static bool _noContent = false;
		private GameObject _labelsInst;
		public static void FadeIn()
		{
			_noContent = true;
			FadeMenu<LoadingScreenMenu>.FadeIn(0.5f);
		}

		public override void OnActivate()
		{
			base.OnActivate();

			if (GameManagers.Match != null)
			{
				GameManagers.Match.OnStateChanged += Match_OnStateChanged;
			}

			// A labels object left from the previous activation is destroyed before anything new
			// is added, including when content is skipped.
			if (_labelsInst)
			{
				Destroy(_labelsInst);
			}
			
			if (_noContent)
			{
				_noContent = false;
				return;
			}
			
			var content = VideoManager.Instance.LoadingScreenContent;
			if (content)
			{
				content.gameObject.SetActive(true);
				if (content.sprite == null)
				{
					image.sprite = null;
					image.color = Color.black;
					// With no sprite the image turns black, and the content object itself is
					// cloned under the canvas group as the first sibling, so it draws behind the
					// other children.
					_labelsInst = Instantiate(content.gameObject, canvasGroup.transform);
					_labelsInst.transform.SetSiblingIndex(0);
					return;
				}

				image.sprite = content.sprite;
				image.color = Color.white;
				return;
			}

			if (GameManagers.Match != null)
			{
				GameMap map = GameManagers.Match.GetSelectedMapData();
				if (map != null)
				{
					image.sprite = map.loadingScreen;
					image.color = Color.white;
					if (map.labelsPrefab)
					{
						_labelsInst = Instantiate(map.labelsPrefab, canvasGroup.transform);
						var labels = _labelsInst.GetComponent<LoadingScreenLabels>();
						if (!string.IsNullOrEmpty(map.localizedNameTag))
						{
							labels.title.SetLocalizedId(map.localizedNameTag);
						}
						if (!string.IsNullOrEmpty(map.localizedDescriptionTag))
						{
							labels.description.SetLocalizedId(map.localizedDescriptionTag);
						}
					}

				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (GameManagers.Match != null)
			{
				GameManagers.Match.OnStateChanged -= Match_OnStateChanged;
			}
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
		}

		private void Match_OnStateChanged(MatchManager.State state)
		{
			if (state == MatchManager.State.RESET)
			{
				_pendingAction = null;
			}
		}
	}
}
