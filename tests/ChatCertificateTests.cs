/*
 * Checks that the chat client refuses a server whose certificate is a freshly made self-signed one
 * for localhost. The constructor writes that certificate and its key as PEM files into a temp
 * folder and passes both paths to StreamerMatch's constructor. The test then plays in streamer
 * mode and expects an AuthenticationException to be logged and no PASS line to be sent in the
 * chat.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.Hosting;
using Xunit;

namespace TalviNix.Tests
{
    /// <summary>A chat server whose certificate is not the one the game ships is refused: the client sends it nothing.</summary>
    public class ChatCertificateTests : StreamerMatch
    {
        /// <summary>
        /// Static, so one temp folder serves every instance xUnit creates for this class; each
        /// constructor call rewrites other.pem and its key file in it.
        /// </summary>
        private static readonly string _folder = Directory.CreateTempSubdirectory("talvinix-cert-").FullName;

        /// <summary>
        /// _Write runs before the base constructor, which is why it and the folder must be static;
        /// its out parameter supplies the key path as the second argument.
        /// </summary>
        public ChatCertificateTests() : base(_Write("other.pem", out string key), key)
        {
        }

        /// <summary>Another self-signed certificate for localhost, and its key, written as PEM files.</summary>
        private static string _Write(string name, out string keyFile)
        {
            using RSA rsa = RSA.Create(2048);
            // The certificate is valid from one day back to one year ahead, so its dates are never
            // what causes the refusal.
            var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            string certFile = Path.Combine(_folder, name);
            keyFile = certFile + ".key";
            File.WriteAllText(certFile, certificate.ExportCertificatePem());
            File.WriteAllText(keyFile, rsa.ExportPkcs8PrivateKeyPem());
            return certFile;
        }

        [Fact]
        public void TheClientRefusesAServerWithAnotherCertificate()
        {
            _PlayInStreamerMode();
            Host.RunSeconds(3f);

            // The refusal must surface as an authentication failure, and the chat must carry no
            // PASS, meaning nothing was sent to the server.
            Assert.Contains(_exceptions, m => m.StartsWith("System.Security.Authentication.AuthenticationException"));
            Assert.DoesNotContain("PASS", _Chat());
            _Play("EndGame 0");
            _BackToTheLobby();
        }
    }
}
