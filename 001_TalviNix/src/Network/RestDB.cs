/*
 * Sends JSON payloads by HTTP POST to a fixed URL with an API key header, without blocking the
 * caller. The constructor stores the URL, the key and a certificate built from raw bytes. Post
 * starts a background thread that runs _Post, which writes the UTF-8 body, then logs either the
 * response status or the error body.
 */
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using PlayFab;
using UnityEngine;


namespace TalviNix.Network
{
	public class RestDB
	{
		private string _dbaseUrl;
		private string _key;
		private X509Certificate _certificate;

		public RestDB(string url, string dbaseKey, byte[] dbCertData)
		{
			_dbaseUrl    = url;
			_key         = dbaseKey;
			_certificate = new X509Certificate(dbCertData);
		}

		public void Post(string json)
		{
			// Post returns at once and the request runs on this thread; being a background thread,
			// it does not keep the process alive on exit.
			var posterThread = new Thread(() => _Post(json));
			posterThread.Name = "DBasePoster";
			posterThread.Priority = System.Threading.ThreadPriority.Lowest;
			posterThread.IsBackground = true;
			posterThread.Start();
		}

		private bool _RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// The server certificate is accepted only when its hash string equals the stored
			// certificate's, whatever policy errors are reported.
			return (certificate.GetCertHashString() == _certificate.GetCertHashString());
		}

		public void _Post(string json)
		{
			HttpWebResponse response = null;
			var request = WebRequest.Create(this._dbaseUrl) as HttpWebRequest;
			// Override the certificate validation process
			request.ServerCertificateValidationCallback = _RemoteCertificateValidationCallback;
			request.Method = "POST";
			request.Accept = "application/json";
			request.ContentType = "application/json";
			request.Headers.Add("cache-control", "no-cache");
			request.Headers.Add("x-apikey", this._key);

			byte[] data = UTF8Encoding.UTF8.GetBytes(json);

			using (var stream = request.GetRequestStream())
			{
				stream.Write(data, 0, data.Length);
				stream.Close();
			}

			try 
			{
				using (response = request.GetResponse() as HttpWebResponse)
				{
					Debug.LogFormat("[StatsDB] {0}", response.StatusDescription);
				}
			}
			catch (WebException e)
			{
				// Logs the server's error body when a response exists, otherwise the exception
				// message.
				Debug.LogError(e.Response != null ? new StreamReader(e.Response.GetResponseStream()).ReadToEnd() : e.Message);
				request.Abort();
			}
		}
	}
}
