// Stand-in for the RestDB service the game posts its match records to: an HTTPS server on this machine that takes a
// POST to a collection, checks its x-apikey header against its own key and prints each record it keeps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace RestDB
{
    public sealed class RestDBServer : IAsyncDisposable
    {
        private readonly WebApplication _app;
        private readonly TextWriter _output;
        private readonly string _apiKey;

        /// <summary>The records kept, in the order they came.</summary>
        public List<string> Records { get; } = new List<string>();

        /// <summary>The port it listens on (the one asked for, or the one the system gave for 0).</summary>
        public int Port { get; private set; }

        /// <summary>Listens on 127.0.0.1 at that port (0: a free one) with the certificate and key of those PEM files.</summary>
        public RestDBServer(int port, string apiKey, string certFile, string keyFile, TextWriter output)
        {
            _apiKey = apiKey;
            _output = output;
            var certificate = X509Certificate2.CreateFromPemFile(certFile, keyFile);
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(certificate)));
            _app = builder.Build();
            _app.MapPost("/rest/{collection}", _Post);
        }

        public async Task StartAsync()
        {
            await _app.StartAsync();
            Port = new Uri(System.Linq.Enumerable.First(_app.Urls)).Port;
        }

        private async Task<IResult> _Post(string collection, HttpRequest request)
        {
            if (request.Headers["x-apikey"] != _apiKey)
            {
                _Print("refused a record for " + collection + ": wrong x-apikey");
                return Results.Json(new { message = "Invalid apikey" }, statusCode: StatusCodes.Status401Unauthorized);
            }
            string record = await new StreamReader(request.Body).ReadToEndAsync();
            lock (Records) Records.Add(record);
            _Print("record for " + collection + ": " + record);
            return Results.Created("/rest/" + collection, new { _id = Guid.NewGuid().ToString("N") });
        }

        private void _Print(string line)
        {
            lock (_output)
            {
                _output.WriteLine("[RestDB] " + line);
                _output.Flush();
            }
        }

        /// <summary>Serves until the process is told to stop (Ctrl+C).</summary>
        public Task WaitForShutdownAsync() => Microsoft.Extensions.Hosting.HostingAbstractionsHostExtensions.WaitForShutdownAsync(_app);

        public async ValueTask DisposeAsync() => await _app.DisposeAsync();
    }
}
