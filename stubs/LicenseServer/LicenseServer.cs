// Stand-in for the maker's licence server (which can't be had here): it reads the hostnames the add-on POSTs as a
// JSON array and always refuses them, answering {"licensed": false, "message": "..."} naming them. It never answers
// licensed; no key, setting or request passes it.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace LicenseServerStandIn
{
    public sealed class LicenseServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        private LicenseServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        // prefix: e.g. "http://127.0.0.1:5080/"
        public static LicenseServer Start(string prefix) => new LicenseServer(prefix);

        public void Dispose() => _listener.Close();

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string[] hostnames;
            try
            {
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    hostnames = JsonConvert.DeserializeObject<string[]>(reader.ReadToEnd()) ?? new string[0];
                }
            }
            catch (JsonException)
            {
                hostnames = new string[0];
            }

            var message = hostnames.Length == 0
                ? "No hostname was sent; nothing is licensed."
                : "Not licensed: " + string.Join(", ", hostnames) + ".";
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { licensed = false, message }));
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
