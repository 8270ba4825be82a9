// Stand-in for UdpKit's UdpPlatform: the transport Bolt is told to run on.
namespace UdpKit
{
    public abstract class UdpPlatform
    {
        /// <summary>Called when Bolt starts on this platform.</summary>
        internal virtual void OnStart()
        {
        }
    }
}
