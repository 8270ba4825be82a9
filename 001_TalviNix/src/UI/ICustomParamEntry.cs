/*
 * Declares a UI entry bound to one modifiable parameter, which exposes its selectable and can
 * destroy itself.
 */
using TalviNix.CustomParameters;
using UnityEngine;
using UnityEngine.UI;

namespace TalviNix.UI
{
    public interface ICustomParamEntry
    {
        void DestroyThis();
        void InitialiseEntry(ISerialisedModifiableParam serialisedModifiableParam);

        Selectable GetSelectable();
    }
}
