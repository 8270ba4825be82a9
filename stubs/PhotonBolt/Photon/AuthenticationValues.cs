// Stand-in for Photon Realtime's AuthenticationValues: the custom authentication a client would log in with.
using System.Collections.Generic;

namespace Photon.Realtime
{
    public enum CustomAuthenticationType
    {
        Steam
    }

    public class AuthenticationValues
    {
        readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

        public string UserId { get; set; }
        public CustomAuthenticationType AuthType { get; set; }

        public void AddAuthParameter(string key, string value)
        {
            _parameters[key] = value;
        }
    }
}
