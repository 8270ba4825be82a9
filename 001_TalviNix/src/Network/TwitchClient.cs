/*
 * Keeps one IRC chat connection over TLS open from a Unity scene object and turns chat messages
 * into command callbacks. Connect only arms a flag, and Update then retries the socket connect at
 * a fixed interval. Once a connect succeeds, Update wraps the socket in a TLS stream, logs in and
 * joins the configured channel. Each frame Update also handles every chat line that is ready,
 * answering PINGs and matching PRIVMSG text against the registered commands, whose names all carry
 * the configured prefix. Message writes outgoing chat on the same stream, and Disconnect or
 * OnDestroy releases the streams and resets the retry state.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using System.Security.Cryptography;
using TalviNix.Utils;

namespace TalviNix.Network
{   
    public class TwitchClient : MonoBehaviour
    {
        public class TwitchCommand
        {
            public string name;
            public bool enabled;
            public TwitchCommandHandler OnCommand;
        }

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it holds the most recently awakened instance.
        /// </summary>
        public static TwitchClient Instance;

        private TwitchClientConfig _config;
        public TwitchClientConfig Config
        {
            get
            {
                return _config;
            }

            set
            {
                _config = value;
            }
        }

        [Header("Client configuration")]

        public string serverName = "irc.chat.twitch.tv";
        public int serverPort = 6667;
        public int connectAttempts = 10;
        public float connectAttemptInterval = 10.0f;

        public bool IsConnected
        {
            get
            {
                return _client != null && _client.Connected;
            }
        }
        private void Awake()
        {
            _commands = new List<TwitchCommand>();

            _connectAttempt = 0;
            // Starting one interval in the past lets the first attempt pass the interval check at
            // once: with the default 10 seconds and Time.time at 0, 0 - (-10) = 10 meets the >=
            // test.
            _lastConnectAttemptTime = -connectAttemptInterval;
            _tryConnect = false;

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Connecting runs before reading, so a connection that completes this frame is also read
        /// this frame.
        /// </summary>
        void Update()
        {
            if (_tryConnect)
            {
                _Connect();
            }

            _ReadChat();
        }

        void OnDestroy()
        {
            Instance = null;
            Disconnect();
        }

        /// <summary>
        /// Without a config this does nothing. Otherwise it only creates the client and sets the
        /// flag, and the actual connect happens later in Update.
        /// </summary>
        public void Connect()
        {
            if (_config == null)
                return;

            if (_client == null)
            {
                _client = new TcpClient();
            }
            if (!_client.Connected)    
            {
                _tryConnect = true;
            }
        }

        public void Disconnect()
        {
            // The client and streams are released whether or not the socket is still connected.
            if (_client != null)
            {
                if (_reader != null)
                {
                    _reader.Close();
                }

                if (_writer != null)
                {
                    _writer.Close();
                }

                if (_sslStream != null)
                {
                    _sslStream.Close();
                }

                _client.Close();
                _client = null;
                // Clearing the flag and the counter stops pending retries and gives the next
                // Connect a full set of attempts.
                _tryConnect = false;
                _connectAttempt = 0;
            }
        }

        public void RegisterCommand(string name, TwitchCommandHandler handler)
        {
            if (_config == null)
                return;

            // Stored names carry the prefix, so with prefix "!" registering "hello" stores
            // "!hello". A second registration of the same name is ignored, and its handler is not
            // added.
            string commandName = _config.commandPrefix + name;

            if (_commands.Find(c => c.name == commandName) == null)
            {
                TwitchCommand cmd = new TwitchCommand();
                cmd.name = commandName;
                cmd.enabled = true;
                cmd.OnCommand += handler;
                _commands.Add(cmd);
            }
        }

        public void UnregisterCommand(string name)
        {
            string commandName = _config.commandPrefix + name;

            int commandIndex = _commands.FindIndex(c => c.name == commandName);
            if (commandIndex != -1)
            {
                _commands.RemoveAt(commandIndex);
            }
        }

        public void EnableCommand(string name, bool enabled)
        {
            // The stored name is compared exactly as given, so the caller passes the prefixed
            // name, such as the one GetCommandNameByIndex returns.
            TwitchCommand cmd = _commands.Find(c => c.name == name);
            if (cmd != null)
            {
                cmd.enabled = enabled;
            }
        }

        public int GetCommandCount()
        {
            return _commands.Count;
        }

        public string GetCommandNameByIndex(int idx)
        {
            if (idx >= 0 && idx < _commands.Count)
            {
                return _commands[idx].name;
            }

            // An index out of range gives an empty string instead of throwing.
            return "";
        }

        public void Message(string text)
        {
            // Skipped if Connect was never called, because _client is null until then.
            if (_client != null && _client.Connected)
            {
                _WriteChat(text);
            }
        }

        private void _Connect()
        {
            if (!_client.Connected)
            {
                // With the defaults this makes at most 10 attempts, 10 seconds apart by Time.time.
                // The counter resets only on success or Disconnect, so after all attempts fail, a
                // new Connect clears the flag at once.
                if (_connectAttempt < connectAttempts)
                {
                    if (Time.time - _lastConnectAttemptTime >= connectAttemptInterval)
                    {
                        _connectAttempt++;
                        _lastConnectAttemptTime = Time.time;                        
                        _client.Connect(serverName, serverPort);

                        if (_client.Connected)
                        {
                            // The bytes are kept in a static field because the validation callback
                            // is static and reads them from there.
                            _certBytes = serverCert.bytes;
                            _sslStream = new SslStream(_client.GetStream(), false, new RemoteCertificateValidationCallback(VerifyServerCertificate));

                            // The reader and writer are built after the handshake, so both go
                            // through the encrypted stream.
                            _sslStream.AuthenticateAsClient(serverName);
                            _reader = new StreamReader(_sslStream);
                            _nextLine = null;
                            _writer = new StreamWriter(_sslStream);

                            // The login lines are buffered and sent together by one Flush. Success
                            // then resets the flag and the counter.
                            _writer.WriteLine("PASS " + _config.authKey);
                            _writer.WriteLine("NICK " + _config.userName);
                            _writer.WriteLine("USER " + _config.userName + " 8 * " + _config.userName);
                            _writer.WriteLine("JOIN #" + _config.channelName);
                            _writer.Flush();
                            _tryConnect = false;
                            _connectAttempt = 0;
                        }
                    }
                }
                else
                {
                    _tryConnect = false;
                }
            }
        }

        public TextAsset serverCert;
        static byte[] _certBytes;

        private TcpClient _client;
        private StreamReader _reader;
        private System.Threading.Tasks.Task<string> _nextLine;
        private StreamWriter _writer;
        private bool _tryConnect;
        private int _connectAttempt;
        private float _lastConnectAttemptTime;
        private List<TwitchCommand> _commands;
        private SslStream _sslStream;

        /// <summary>
        /// Accepts the server only when its certificate equals the bundled one, which is built from
        /// the stored bytes with Translator.Instance.certPack as the password. The chain and the
        /// policy errors are not checked.
        /// </summary>
        private static bool VerifyServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            //Load bundled cert
            X509Certificate localCert = new X509Certificate(_certBytes, Translator.Instance.certPack);

            return localCert.Equals(certificate);
        }

        private void _ReadChat()
        {
            // Available counts raw socket bytes only, and a blocking read would stall the frame,
            // so a line is read asynchronously: lines buffered by the reader or the TLS layer are
            // handled at once, every line ready this frame.
            while (_client != null
             && _client.Connected
             && _sslStream.IsAuthenticated)
            {
                // A pending read is kept across frames, and a new one starts only after the last
                // result has been taken.
                if (_nextLine == null)
                    _nextLine = _reader.ReadLineAsync();
                if (!_nextLine.IsCompleted)
                    return;
                var line = _nextLine;
                _nextLine = null;
                string text = line.Result;
                // A null line means the stream has ended, so reading stops for this frame.
                if (text == null)
                    return;
                //Handle ping response
                if (text.StartsWith("PING"))
                {
                    // After the reply the loop continues, so any other lines that are ready are
                    // still handled this frame.
                    _writer.WriteLine("PONG :tmi.twitch.tv");
                    _writer.Flush();
                    continue;
                }

                //Check if it's privmsg and command
                if (text.Contains("PRIVMSG"))
                {
                    int i = text.IndexOf("!", 1);
                    string author = text.Substring(0, i);
                    author = author.Substring(1);

                    // The first colon after index 1 is the one before the message body, so text
                    // becomes "!hello".
                    i = text.IndexOf(":", 1);
                    text = text.Substring(i + 1);

                    // Requiring a length above 1 rules out a message that is only the prefix.
                    if (text.Length > 1
                        && text.StartsWith(_config.commandPrefix))
                    {
                        for (int j = 0; j < _commands.Count; ++j)
                        {
                            TwitchCommand cmd = _commands[j];

                            // Names are matched as prefixes, so "!hello" also fires for
                            // "!helloworld". Every enabled command that matches is called with the
                            // author, in registration order.
                            if (cmd.enabled
                                && cmd.OnCommand != null
                                && text.StartsWith(cmd.name))
                            {
                                _commands[j].OnCommand(author);
                            }
                        }                        
                    }
                }               
            }
        }

        private void _WriteChat(string message)
        {
            string channel = _config.channelName;
            string userName = _config.userName;
            string msgPattern = string.Format(":{0}!{0}@{0}.tmi.twitch.tv PRIVMSG #{1} :{2}", userName, channel, message);
            _writer.WriteLine(msgPattern);
            _writer.Flush();
        }
    }
}
