// Stand-in for UdpKit.Platform.Photon's PhotonSession: a published room, with the host token it was published with.
using Bolt;

namespace UdpKit.Platform.Photon
{
    public class PhotonSession : UdpSession
    {
        byte[] _tokenBytes;
        IProtocolToken _token;
        bool _tokenRead;

        /// <summary>
        /// The host's token, read from the bytes it was published as; null when it had none or
        /// its class is not registered here.
        /// </summary>
        public IProtocolToken GetProtocolToken()
        {
            if (!_tokenRead)
            {
                _token = BoltInternal.Tokens.FromBytes(_tokenBytes);
                _tokenRead = true;
            }
            return _token;
        }

        internal void SetToken(byte[] bytes)
        {
            _tokenBytes = bytes;
            _token = null;
            _tokenRead = false;
        }
    }
}
