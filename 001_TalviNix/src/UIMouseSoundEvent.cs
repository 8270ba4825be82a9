using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace TalviNix
{
	// Play a sound when the mouse hovers over or clicks an element.
	public class UIMouseSoundEvent : MonoBehaviour
	{

		private Selectable _selectable;			// Sounds only play while this selectable is enabled.

		/// <summary>
		/// Fetched in Awake because both callbacks check this component before playing.
		/// </summary>
		void Awake()
		{
			_selectable = GetComponent<Selectable>();
		}

		/// <summary>
		/// Reuses an existing EventTrigger so listeners already on it keep working; entries are
		/// appended, not replaced.
		/// </summary>
		void Start()
		{
			// Locate any pre-existing EventTrigger component.
			EventTrigger et = GetComponent<EventTrigger>();

			// Add an EventTrigger component to the target game object.
			if (et == null)
				et = this.gameObject.AddComponent<EventTrigger>();


			// Create a new entry for each EventTrigger type.
			EventTrigger.Entry hoverEntry = new EventTrigger.Entry();
			hoverEntry.eventID = EventTriggerType.PointerEnter;
			// A missing or disabled Selectable silences both hover and click sounds.
			hoverEntry.callback.AddListener((data) => {
				if (_selectable && _selectable.enabled)
				{
					SoundManager.Play(SoundManager.UIEvent.Hover);
				}
			});

			et.triggers.Add(hoverEntry);


			EventTrigger.Entry clickEntry = new EventTrigger.Entry();
			clickEntry.eventID = EventTriggerType.PointerClick;
			clickEntry.callback.AddListener((data) => {
				if (_selectable && _selectable.enabled)
				{
					SoundManager.Play(SoundManager.UIEvent.Submit);
				}
			});

			et.triggers.Add(clickEntry);
		}
	}
}
