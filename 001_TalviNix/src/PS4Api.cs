/*
 * Unity component, one per GameObject, holding a PS4 region choice that defaults to SCEE.
 */
namespace TalviNix
{
    [UnityEngine.DisallowMultipleComponent]
    public class PS4Api : PlatformAPI
    {
        public enum Region
        {
            SCEE,
            SCEA,
            SCEJA
        };

        public Region region = Region.SCEE;
    }
} // namespace TalviNix
