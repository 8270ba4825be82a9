/*
 * Animator state behaviour that fades one animator layer's weight in or out depending on which
 * states layers are in. Each instance on an Animator subscribes to the state-enter event of every
 * instance on that Animator, itself included. Whenever any of them enters a state, the state's
 * hash is pushed into the listeners' conditions for that layer. On update the weight moves toward
 * 1 only while every condition is valid, and toward 0 otherwise, at rates derived from the
 * transition times. Setup runs lazily on the first update.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace TalviNix
{
	public class HeroLayerWeightBehaviour : StateMachineBehaviour
	{

		[Header("Parameters")]
		public int applicableLayerIndex = 1;
		public float transitionTimeUp = 0.15f;
		public float transitionTimeDown = 0.25f;
		/// <summary>
		/// Every condition must be valid for the layer to rise; with an empty array the weight
		/// always rises.
		/// </summary>
		public ValidStatesCondition[] stateConditions;



		[System.Serializable]
		public class ValidStatesCondition
		{
			/// <summary>
			/// When true the meaning is inverted: the condition is valid while the watched layer is
			/// not in any listed state.
			/// </summary>
			public bool excluded;
			public int layerIndex;
			public string[] listenedStates;

			[NonSerialized]
			public HashSet<int> _states;


			/// <summary>
			/// Must run before UpdateConditions, which reads _states. Names are hashed with
			/// Animator.StringToHash so they match shortNameHash.
			/// </summary>
			public void InitialiseStates()
			{
				_states = new HashSet<int>();
				for (int j = listenedStates.Length - 1; j >= 0; j--)
					_states.Add(Animator.StringToHash(listenedStates[j]));
			}

			public void UpdateConditions(int stateHash)
			{
				bool contains = _states.Contains(stateHash);
				// For example, if listenedStates holds "Run", entering Run makes the condition
				// valid when excluded is false and invalid when excluded is true. IsValid stays
				// false until the first update.
				IsValid = contains ? !excluded : excluded;
			}

			public bool IsApplicableForLayer(int layer)
			{
				return layer == layerIndex;
			}

			public bool IsValid
			{
				get;
				protected set;
			}

		}



		#region Private

		private int _currentStateHash;
		private Animator _anim;
		private bool _layerUp;
		private float _layerWeight;
		private float _transitionSpeedUp;
		private float _transitionSpeedDown;
		private HeroLayerWeightBehaviour[] _weightBehaviours;

		private event Action<Animator, int, int> _OnGlobalStateEnter;

		/// <summary>
		/// Converts the times to rates per second, so 0.15 s becomes about 6.67 weight per second.
		/// The starting weight is read from the animator so a fade continues from where it is.
		/// </summary>
		public void Setup(Animator animator)
		{
			_anim = animator;
			_transitionSpeedUp = 1f / transitionTimeUp;
			_transitionSpeedDown = 1f / transitionTimeDown;

			_layerWeight = animator.GetLayerWeight(applicableLayerIndex);
			_layerUp = _layerWeight > 0.5f;

			for (int i = stateConditions.Length - 1; i >= 0; i--)
			{
				stateConditions[i].InitialiseStates();
			}

			_weightBehaviours = _anim.GetBehaviours<HeroLayerWeightBehaviour>();

			//Get state switches from other behaviours
			for (int i = _weightBehaviours.Length - 1; i >= 0; i--)
			{
				// Each Setup subscribes to every behaviour and replays the last state hash each
				// one recorded, so a behaviour set up later still learns the states entered before
				// it.
				_weightBehaviours[i]._OnGlobalStateEnter += _OnStateEnterGlobal;
				_OnStateEnterGlobal(_weightBehaviours[i]._anim, _weightBehaviours[i]._currentStateHash, _weightBehaviours[i].applicableLayerIndex);
			}
		}

		override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateUpdate(animator, stateInfo, layerIndex);

			// The first update only runs Setup and broadcasts the current state; the weight does
			// not change that frame.
			if (!_anim)
			{
				Setup(animator);
				_OnGlobalStateEnter?.Invoke(animator, stateInfo.shortNameHash, layerIndex);
				return;
			}

			//Check validness
			for (int i = stateConditions.Length - 1; i >= 0; i--)
				if (!stateConditions[i].IsValid)
				{
					_layerUp = false;
					// The step is rate × deltaTime, so with 0.25 s the weight goes from 1 to 0 in
					// a quarter second whatever the frame rate.
					_layerWeight = Mathf.MoveTowards(_layerWeight, 0f, _transitionSpeedDown * Time.deltaTime);
					_anim.SetLayerWeight(applicableLayerIndex, _layerWeight);
					return;
				}

			_layerUp = true;
			_layerWeight = Mathf.MoveTowards(_layerWeight, 1f, _transitionSpeedUp * Time.deltaTime);
			_anim.SetLayerWeight(applicableLayerIndex, _layerWeight);

		}

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{

			base.OnStateEnter(animator, stateInfo, layerIndex);

			// Stored so that Setup calls made later by other behaviours can replay it.
			_currentStateHash = stateInfo.shortNameHash;

			//Signal global state enter (local animator)
			_OnGlobalStateEnter?.Invoke(animator, _currentStateHash, layerIndex);
		}

		/// <summary>
		/// Only conditions watching the layer that entered the state are updated; the others keep
		/// their previous validity.
		/// </summary>
		private void _OnStateEnterGlobal(Animator animator, int stateNameHash, int layerIndex)
		{
			//Propagate conditions update
			for (int i = stateConditions.Length - 1; i >= 0; i--)
				if (stateConditions[i].IsApplicableForLayer(layerIndex))
					stateConditions[i].UpdateConditions(stateNameHash);
		}


		#endregion
	}
}
