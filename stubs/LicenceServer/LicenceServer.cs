// Stand-in for the licence server that the SC suite asks over HTTP (licence requests, licence file uploads and
// downloads, settings LICENCE/URL, URL_REQUEST, URL_REWRITE): it answers every request with 403 Forbidden and
// grants nothing.   mono LicenceServer.exe [port]   (listens on 127.0.0.1, port 8765 by default)
using System;
using System.Net;
using System.Text;

namespace LicenceServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string prefix = "http://127.0.0.1:" + (args.Length > 0 ? args[0] : "8765") + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Licence server stand-in on " + prefix + ": every request is refused.");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + ctx.Request.HttpMethod + " " + ctx.Request.RawUrl + " -> 403");
                byte[] body = Encoding.UTF8.GetBytes("Keine Lizenz: die Anfrage wird abgelehnt.");
                ctx.Response.StatusCode = 403;
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }
    }
}
