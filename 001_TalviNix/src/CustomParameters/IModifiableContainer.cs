/*
 * Declares a named container that can create, hand out and destroy a shallow copy of itself, and
 * tell whether it is itself a copy.
 */
using UnityEngine;

namespace TalviNix.CustomParameters
{
    public interface IModifiableContainer
    {
		IModifiableContainer GetShallowCopy();
        void CreateShallowCopy();
        void DestroyShallowCopy();

        string ContainerName
        {
            get;
        }

        bool IsCopy
        {
            get;
        }
    }
}
