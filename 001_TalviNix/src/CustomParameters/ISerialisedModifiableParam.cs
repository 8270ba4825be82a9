/*
 * Describes one tunable parameter by its id, host and field tags and its working container. It
 * also carries flags for being modified and client-sensitive, and a way to revert to its original
 * value.
 */
namespace TalviNix.CustomParameters
{
    public interface ISerialisedModifiableParam
    {
		void RevertToOriginal();
        IModifiableContainer WorkContainer
        {
            get;
        }
        string HostNameTag
        {
            get;
        }
        string FieldNameTag
        {
            get;
        }
        bool IsModified
        {
            get;
        }
        bool ClientSensitive
        {
            get;
        }
        int Id
        {
            get;
        }
    }
}
