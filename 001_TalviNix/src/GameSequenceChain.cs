using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
	/// <summary>
	/// Plays each prefab in sequencePrefabs in order, one at a time, advancing in Update once the
	/// active sequence reports it is no longer playing.
	/// </summary>
	public class GameSequenceChain : MonoBehaviour
	{
		[HideInInspector]
		public GameObject[] sequencePrefabs;
		/// <summary>
		/// Indices into sequencePrefabs that Skip always stops at; Skip finds the first entry
		/// greater than the current index, so keep them in ascending order.
		/// </summary>
		public int[] unskippableSequences;
		public bool instantiateSequences = true;

		public int PlayIndex { get { return _playIdx; } set { _playIdx = value; } }
		public int SequenceIndex { get { return _activeSequenceIdx; } }
		public bool IsStarting { get { return _chainStarting; } }

		protected int _playIdx;
		protected GameSequence _activeSequence;
		protected int _activeSequenceIdx;
		bool _chainStarting = false;
		private bool _playing;
		public System.Action OnChainFinished;
		private HashSet<int> _sequenceSkips;
		public System.Action<GameSequenceChain, GameSequence> OnPlaySequence;


		public virtual void Play()
		{

			if (sequencePrefabs == null || sequencePrefabs.Length == 0)
			{
				return;
			}

			Stop();
			_chainStarting = true;
			_playing = true;
			// Starts one before PlayIndex because _PlayNext increments first; PlayIndex 0 makes
			// this -1 and plays prefab 0.
			_activeSequenceIdx = _playIdx - 1;
			_PlayNext();
		}

		public virtual void Stop()
		{
			_playing = false;
			if (_activeSequence == null)
				return;
			_activeSequence.Stop();
			if (instantiateSequences)
				Destroy(_activeSequence.gameObject);
			else
				_activeSequence.gameObject.SetActive(false);
			_activeSequence = null;
		}

		public virtual bool Skip()
		{
			// If there is nothing to skip, just return
			if (sequencePrefabs == null || sequencePrefabs.Length == 0)
			{
				return true;
			}

			// If a sequence is running, skip the running sequence
			if (_activeSequence != null && _playing)
			{
				// If the current sequence is itself a sequence chain, try to directly skip it
				GameSequenceChain childChain = _activeSequence.GetComponent<GameSequenceChain>();
				if (childChain != null && !childChain.Skip())
				{
					return false;
				}

				// Jump to the next unskippable sequence
				int newId = System.Array.Find<int>(unskippableSequences, (seq) => { return seq > _activeSequenceIdx; });
				if (newId > _activeSequenceIdx)
				{
					// Restarting through Play() stops and removes the current sequence before the
					// target one is created.
					PlayIndex = newId;
					Play();

					// If the current sequence is itself a sequence chain, try to skip it
					childChain = _activeSequence != null ? _activeSequence.GetComponent<GameSequenceChain>() : null;
					if (childChain != null)
					{
						childChain.Skip();
						return false;
					}
					return false;
				}

				return true;
			}

			return true;
		}

		public virtual bool CanSkip()
		{
			// If there is nothing to skip, just return
			if (sequencePrefabs == null || sequencePrefabs.Length == 0)
			{
				return false;
			}

			// If a sequence is running, check whether the running sequence can be skipped
			if (_activeSequence != null && _playing)
			{
				// If the current sequence is itself a sequence chain, ask it directly
				GameSequenceChain childChain = _activeSequence.GetComponent<GameSequenceChain>();
				if (childChain != null)
				{
					return childChain.CanSkip();
				}

				// A sequence counts as skippable only when its index is absent from
				// unskippableSequences.
				return System.Array.FindIndex(unskippableSequences, (seq) => { return seq == _activeSequenceIdx; }) < 0;
			}

			return false;
		}

		public bool IsPlaying()
		{
			return _activeSequence != null;
		}

		public int GetActiveSequenceIndex()
		{
			return _activeSequenceIdx;
		}

		public void SkipSequenceIndex(int idx)
		{
			// Skip indices persist until the component is recreated; nothing here removes them.
			_sequenceSkips.Add(idx);
		}

		void Awake()
		{
			_sequenceSkips = new HashSet<int>();
			if (!instantiateSequences)
			{
				// With instantiateSequences off, the prefab entries are scene objects that are
				// toggled active instead of cloned, so they start hidden.
				for (int i = 0; i < sequencePrefabs.Length; i++)
				{
					sequencePrefabs[i].SetActive(false);
				}
			}
			_playIdx = 0;
		}

		void Update()
		{
			if (_playing && _activeSequence != null && !_activeSequence.IsPlaying())
			{
				_PlayNext();
			}
		}

		void OnDestroy()
		{
			Stop();
		}

		void _PlayNext()
		{
			// Clean previous sequence
			if (_activeSequence)
			{
				if (instantiateSequences)
					Destroy(_activeSequence.gameObject);
				else
					_activeSequence.gameObject.SetActive(false);
			}
			// Reaching the end resets the index to -1 and fires OnChainFinished before clearing
			// _playing.
			_activeSequenceIdx++;
			if (_activeSequenceIdx >= sequencePrefabs.Length)
			{
				_activeSequenceIdx = -1;
				_activeSequence = null;
				if (OnChainFinished != null)
					OnChainFinished();
				_playing = false;
			}
			else
			{
				// Stop at skipped sequences
				if (_sequenceSkips.Contains(_activeSequenceIdx))
				{
					// The previous sequence is already cleaned, so move straight on past the
					// skipped index instead of waiting for Update.
					_activeSequence = null;
					_PlayNext();
					return;
				}

				GameObject go;
				if (instantiateSequences)
					go = GameObject.Instantiate(sequencePrefabs[_activeSequenceIdx], transform);
				else
				{
					go = sequencePrefabs[_activeSequenceIdx];
					go.SetActive(true);
				}
				if (!go) return;

				_activeSequence = go.GetComponent<GameSequence>();
				if (_activeSequence)
				{
					if (OnPlaySequence != null)
						OnPlaySequence(this, _activeSequence);
					// ParentChain is set before Play so the sequence can reach this chain as soon
					// as it starts.
					_activeSequence.ParentChain = this;
					_activeSequence.Play();
				}
			}
			_chainStarting = false;
		}
	}
}
