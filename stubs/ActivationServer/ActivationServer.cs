// Stand-in for the activation (licence) server (an outside service, not available here). The service's
// activation proxy posts each request as JSON to <server>/json/reply/<RequestType>; this server listens on
// 127.0.0.1 at the configured port and refuses every request, in the form the proxy's JSON service client
// reads as an error: HTTP 403 with the reason and a ResponseStatus body.
using System;
using System.Configuration;
using System.Net;
using System.Text;

namespace ActivationServer
{
    internal static class Program
    {
        private static void Main()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{ConfigurationManager.AppSettings["Port"]}/");
            listener.Start();
            Console.WriteLine($"Activation server stand-in on {string.Join(" ", listener.Prefixes)}: every request is refused.");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string request = context.Request.Url.Segments[context.Request.Url.Segments.Length - 1].Trim('/');
                string message = $"The licence server refuses the {request} request";
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath}: refused");
                byte[] body = Encoding.UTF8.GetBytes($"{{\"ResponseStatus\":{{\"ErrorCode\":\"Forbidden\",\"Message\":\"{message}.\"}}}}");
                context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                context.Response.StatusDescription = message;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
