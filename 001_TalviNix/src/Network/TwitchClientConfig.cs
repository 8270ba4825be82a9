/*
 * Holds the channel, user name, auth key and command prefix for a Twitch client as plain fields.
 */
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Timers;
using UnityEngine;

namespace TalviNix.Network
{
	public class TwitchClientConfig
	{
		public	string	channelName;
		public	string	userName;
		public	string	authKey;
		public	string	commandPrefix;
	}
}
