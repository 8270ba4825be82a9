/*
 * Shows the Valhalla hazard's activation as a set of rune elements that rise from closedHeight to
 * openedHeight one after another. Activate toggles the button rune, plays a sound and restarts a
 * coroutine that ramps a local progress value with the same timing rule as the actor. The visuals
 * therefore track the actor's ramp without receiving its value. Each change of progress
 * repositions every element. Parameters are fetched lazily from the target actor on the first
 * Activate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
    public class ValhallaHazardGeometry : HazardGeometry
    {
        [Header("Runes")]
        public Transform elementsParent;
        public float closedHeight;
        public float openedHeight;
        public GameObject buttonRune;

        [Header("Sounds")]
        public AudioSource source;
        public AudioClipList activationSounds;
        public AudioClipList buttonSounds;

        private float _activationProgress;
        private Transform[] _elements;
        private ValhallaHazardParameters _hazardParams;
        private Coroutine _activatingRoutine;

        /// <summary>
        /// The setter skips equal values, so the elements are only repositioned when progress
        /// actually moves.
        /// </summary>
        private float ActivationProgress
        {
            get => _activationProgress;
            set
            {
                if (_activationProgress == value)
                    return;

                _activationProgress = value;
                OnActivationProgressChanged(_activationProgress);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if (elementsParent)
            {
                // The elements are the direct children in hierarchy order, and that order decides
                // which element rises first.
                _elements = new Transform[elementsParent.childCount];
                for (int i = 0; i < elementsParent.childCount; i++)
                    _elements[i] = elementsParent.GetChild(i);
            }
        }

        public void SpawnMinion()
        {
            if (source && activationSounds)
                activationSounds.Play(ref source, true);
        }

        public void Activate(bool activate)
        {
            buttonRune.SetActive(activate);

            if (source && buttonSounds)
                buttonSounds.Play(ref source, true);

            if (_hazardParams == null)
                _hazardParams = (ValhallaHazardParameters)MatchMode.Parameters.GetHazard(((ValhallaHazardActor)TargetObject).parameters.name);

            if (_activatingRoutine != null)
                StopCoroutine(_activatingRoutine);

            _activatingRoutine = StartCoroutine(_ActivatingRoutine(activate));
        }

        private void OnActivationProgressChanged(float value)
        {
            // Progress is split into equal slices. With 4 elements, each slice covers 0.25. A
            // value of 0.6 gives percOfOpen 2.4, index 2 and sub value 0.4: elements 0 and 1 are
            // fully open, element 2 is 40% of the way up and element 3 stays closed. At value 1,
            // the index equals the element count and every element is open.
            float elementValuePerc = 1f / _elements.Length;

            float percOfOpen = value / elementValuePerc;
            int elementIndex = Mathf.FloorToInt(percOfOpen);
            float elementSubValue = (value - elementIndex * elementValuePerc) / elementValuePerc;

            for (int i = 0; i < _elements.Length; ++i)
            {
                float height = closedHeight;

                if (i < elementIndex)
                    height = openedHeight;
                else if (i == elementIndex)
                    height = Mathf.Lerp(closedHeight, openedHeight, elementSubValue);

                // Only the local Y changes; X and Z keep their authored values.
                _elements[i].transform.localPosition = _elements[i].transform.localPosition.WithY(height);
            }
        }

        private IEnumerator _ActivatingRoutine(bool activate)
        {
            float time = 0;
            // Same rule as the actor: the duration is proportional to the distance between the
            // current progress and the target.
            float lerpTime = activate ? (1 - ActivationProgress) * _hazardParams.spawnerActivationTime : ActivationProgress * _hazardParams.spawnerDeactivationTime;
            float initialProgress = ActivationProgress;
            float targetProgress = activate ? 1 : 0;

            while (time < lerpTime)
            {
                float t = time / lerpTime;
                ActivationProgress = Mathf.Lerp(initialProgress, targetProgress, t);

                time += Time.deltaTime;
                yield return null;
            }

            ActivationProgress = activate ? 1f : 0f;
        }
    }
}
