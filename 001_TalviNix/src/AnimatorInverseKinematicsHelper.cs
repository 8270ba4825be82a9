using System;
using UnityEngine;

namespace TalviNix
{
    /// <summary>
    ///     Helper class for Animator Inverse kinematics
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class AnimatorInverseKinematicsHelper : MonoBehaviour
    {
        #region Public Variables

        /// <summary>
        /// observes the IK events on the instance    
        /// </summary>
        public Action<Animator> OnAnimIK;

        #endregion Public Variables

        #region Private Variables

        private Animator _anim;

        #endregion Private Variables

        #region MonoBehaviour Callbacks

        /// <summary>
        /// Monobehaviour method, very first update
        /// </summary>
        private void Awake()
        {
            // RequireComponent keeps an Animator here, and caching it in Awake avoids a lookup on
            // every IK pass.
            _anim = GetComponent<Animator>();
        }

        /// <summary>
        /// Monobehaviour method, updates IK on animator
        /// </summary>
        private void OnAnimatorIK(int layerIndex)
        {
            // Runs once per IK-enabled layer, but listeners aren't told which layer. Without
            // subscribers it does nothing.
            OnAnimIK?.Invoke(_anim);
        }

        #endregion MonoBehaviour Callbacks
    }
}
