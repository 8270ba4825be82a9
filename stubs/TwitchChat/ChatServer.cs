// Stand-in for the Twitch chat server (IRC over TLS): it accepts a client with the certificate of the PEM files, takes
// PASS/NICK/USER/JOIN, answers PING, prints each line a client sends, and relays viewers' messages to the joined channel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace TwitchChat
{
    public sealed class ChatServer : IDisposable
    {
        private const string c_host = "tmi.twitch.tv";

        private sealed class Client
        {
            public StreamWriter writer;
            public string nick;
            public string channel;
        }

        private readonly X509Certificate2 _certificate;
        private readonly TcpListener _listener;
        private readonly TextWriter _output;
        private readonly List<Client> _clients = new List<Client>();

        /// <summary>The port it listens on (the one asked for, or the one the system gave for 0).</summary>
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Listens on 127.0.0.1 at that port (0: a free one).</summary>
        public ChatServer(int port, string certFile, string keyFile, TextWriter output)
        {
            _output = output;
            // Exported and read back, so the key can serve a TLS handshake on every platform.
            using (var pem = X509Certificate2.CreateFromPemFile(certFile, keyFile))
                _certificate = X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(_Accept) { IsBackground = true, Name = "ChatAccept" }.Start();
        }

        /// <summary>A viewer's message, sent to every client that joined a channel.</summary>
        public void Say(string viewer, string text)
        {
            lock (_clients)
            {
                foreach (Client client in _clients)
                    if (client.channel != null)
                        _Send(client, string.Format(":{0}!{0}@{0}.{1} PRIVMSG #{2} :{3}", viewer, c_host, client.channel, text));
            }
        }

        private void _Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient tcp = _listener.AcceptTcpClient();
                    new Thread(() => _Serve(tcp)) { IsBackground = true, Name = "ChatClient" }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void _Serve(TcpClient tcp)
        {
            var client = new Client();
            try
            {
                using (tcp)
                using (var ssl = new SslStream(tcp.GetStream(), false))
                {
                    ssl.AuthenticateAsServer(_certificate);
                    var reader = new StreamReader(ssl);
                    client.writer = new StreamWriter(ssl) { NewLine = "\r\n" };
                    lock (_clients) _clients.Add(client);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] words = line.Split(' ');
                        string command = words[0].ToUpperInvariant();
                        _Print(client, command == "PASS" ? "PASS ********" : line);
                        lock (_clients)
                        {
                            if (command == "PING")
                                _Send(client, "PONG :" + c_host);
                            else if (command == "NICK" && words.Length > 1)
                            {
                                client.nick = words[1];
                                _Send(client, string.Format(":{0} 001 {1} :Welcome, GLHF!", c_host, client.nick));
                            }
                            else if (command == "JOIN" && words.Length > 1 && client.nick != null)
                            {
                                client.channel = words[1].TrimStart('#');
                                _Send(client, string.Format(":{0}!{0}@{0}.{1} JOIN #{2}", client.nick, c_host, client.channel));
                            }
                        }
                    }
                }
            }
            catch (IOException)
            {
                // The client went away.
            }
            catch (System.Security.Authentication.AuthenticationException e)
            {
                _Print(client, "refused: " + e.Message);
            }
            finally
            {
                lock (_clients) _clients.Remove(client);
                _Print(client, "(disconnected)");
            }
        }

        private static void _Send(Client client, string line)
        {
            try
            {
                client.writer.WriteLine(line);
                client.writer.Flush();
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void _Print(Client client, string line)
        {
            lock (_output)
            {
                _output.WriteLine("[chat] " + (client.nick ?? "?") + ": " + line);
                _output.Flush();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
            {
                foreach (Client client in _clients) client.writer?.Dispose();
            }
        }
    }
}
