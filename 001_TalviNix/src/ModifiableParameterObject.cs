/*
 * Base asset for parameter sets that can be modified through a shallow copy. GetShallowCopy
 * returns the clone or null, and OnEnable clears any copy when the asset is enabled. Subclasses
 * can override CreateShallowCopy and reach the protected _safeCopy.
 */
using UnityEngine;
using TalviNix.CustomParameters;

namespace TalviNix
{
	public class ModifiableParameterObject : ScriptableObject, IModifiableContainer
	{
		[Header("Container Name")]
		public string containerName = "Container Name";

		public string ContainerName
		{
			get { return containerName; }
		}

		public IModifiableContainer GetShallowCopy()
		{
			return _safeCopy;
		}

        public bool IsCopy
        {
            get { return _isCopy; }
        }

        private void OnEnable()
        {
            _isCopy = false;
            _safeCopy = null;
        }

        /// <summary>
        /// Makes a clone only if none exists. The clone's _safeCopy points at itself and its IsCopy
        /// is true, so asking the clone for its copy returns the clone.
        /// </summary>
        public virtual void CreateShallowCopy()
		{
            if (_safeCopy == null)
            {
                _safeCopy = MemberwiseClone() as ModifiableParameterObject;
                _isCopy = false;

                _safeCopy._safeCopy = _safeCopy;
                _safeCopy._isCopy = false;
                _safeCopy._isCopy = true;
            }               
		}

		public void DestroyShallowCopy()
		{		
			_safeCopy = null;
		}

		protected ModifiableParameterObject _safeCopy;

		bool _isCopy;
	}
}
