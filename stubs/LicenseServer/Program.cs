// Stand-in for the online licence service, which can't be had here. It always refuses: GET
// /api/v1/health answers `null` (the service is up), and every other request gets 403 Forbidden
// with a small JSON body naming the refusal. No key, setting, date or request makes it grant
// anything. It listens on localhost, port 8080 unless another is given, until it is stopped.
using System;
using System.Net;
using System.Text;

public static class LicenseServer
{
    public static void Main(string[] args)
    {
        string port = args.Length > 0 ? args[0] : "8080";
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();
        Console.WriteLine($"licence stand-in listening on http://localhost:{port}/api/v1 (it refuses every licence)");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            bool health = context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath == "/api/v1/health";
            string body = health ? "null" : "{\"error\":\"refused: this stand-in grants no licence\"}";
            context.Response.StatusCode = health ? 200 : 403;
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
