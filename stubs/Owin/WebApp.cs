// Stand-in for Microsoft.Owin.Hosting.WebApp (Katana), which no registry serves: Start creates the
// startup class, calls its Configuration(IAppBuilder) and serves the url with System.Net.HttpListener
// until disposed: the static path from the working folder, the rest through Web API's HttpServer.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>Throws when the url can't be listened on, for example when its port is taken.</summary>
        public static IDisposable Start<TStartup>(string url)
        {
            AppBuilder app = new AppBuilder();
            object startup = Activator.CreateInstance(typeof(TStartup));
            typeof(TStartup).GetMethod("Configuration", new Type[] { typeof(IAppBuilder) }).Invoke(startup, new object[] { app });
            Server server = new Server(app, url);
            server.Start();
            return server;
        }
    }

    internal class Server : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly HttpMessageInvoker m_webApi;
        private readonly string m_staticPath;
        private readonly bool m_errorPage;

        public Server(AppBuilder app, string url)
        {
            object value;
            if (app.Properties.TryGetValue(AppBuilderExtensions.WebApiKey, out value))
                m_webApi = new HttpMessageInvoker(new HttpServer((HttpConfiguration)value));
            if (app.Properties.TryGetValue(AppBuilderExtensions.StaticFilesKey, out value))
                m_staticPath = "/" + ((string)value).Trim('/');
            m_errorPage = app.Properties.ContainsKey(AppBuilderExtensions.ErrorPageKey);
            m_listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
        }

        public void Start()
        {
            m_listener.Start();
            Thread loop = new Thread(Listen) { IsBackground = true, Name = "WebApp" };
            loop.Start();
        }

        private void Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (m_staticPath != null && (path.Equals(m_staticPath, StringComparison.OrdinalIgnoreCase)
                    || path.StartsWith(m_staticPath + "/", StringComparison.OrdinalIgnoreCase)))
                    ServeFile(context, Uri.UnescapeDataString(path));
                else if (m_webApi != null)
                    ServeWebApi(context);
                else
                    context.Response.StatusCode = 404;
            }
            catch (Exception ex)
            {
                try
                {
                    context.Response.StatusCode = 500;
                    if (m_errorPage)
                    {
                        // This page carries only the exception's message, unlike Katana's error
                        // page middleware, which also shows the stack trace and request details.
                        byte[] page = System.Text.Encoding.UTF8.GetBytes("<html><body><h1>Errore</h1><p>" + WebUtility.HtmlEncode(ex.Message) + "</p></body></html>");
                        context.Response.ContentType = "text/html; charset=utf-8";
                        context.Response.OutputStream.Write(page, 0, page.Length);
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>Path segments are matched ignoring case, as on Windows.</summary>
        private void ServeFile(HttpListenerContext context, string path)
        {
            string current = Directory.GetCurrentDirectory();
            foreach (string segment in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (segment == "." || segment == ".." || !Directory.Exists(current))
                {
                    current = null;
                    break;
                }
                current = Directory.EnumerateFileSystemEntries(current)
                    .FirstOrDefault(e => string.Equals(Path.GetFileName(e), segment, StringComparison.OrdinalIgnoreCase));
                if (current == null)
                    break;
            }
            if (current == null || !File.Exists(current))
            {
                context.Response.StatusCode = 404;
                return;
            }
            byte[] content = File.ReadAllBytes(current);
            context.Response.ContentType = ContentType(Path.GetExtension(current));
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
        }

        private static string ContentType(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".html": case ".htm": return "text/html";
                case ".css": return "text/css";
                case ".js": return "application/javascript";
                case ".json": return "application/json";
                case ".xml": return "application/xml";
                case ".txt": case ".log": return "text/plain";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".ico": return "image/x-icon";
                case ".svg": return "image/svg+xml";
                case ".xls": return "application/vnd.ms-excel";
                // An unknown extension is served here as application/octet-stream, while Katana's
                // static file middleware by default answers 404 for types it does not know.
                default: return "application/octet-stream";
            }
        }

        private void ServeWebApi(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(req.HttpMethod), req.Url);
            if (req.HasEntityBody)
                request.Content = new StreamContent(req.InputStream);
            foreach (string name in req.Headers.AllKeys)
            {
                string[] values = req.Headers.GetValues(name);
                if (!request.Headers.TryAddWithoutValidation(name, values) && request.Content != null)
                    request.Content.Headers.TryAddWithoutValidation(name, values);
            }

            using (HttpResponseMessage response = m_webApi.SendAsync(request, CancellationToken.None).Result)
            {
                HttpListenerResponse res = context.Response;
                res.StatusCode = (int)response.StatusCode;
                foreach (var header in response.Headers)
                    if (!WebHeaderCollection.IsRestricted(header.Key, true))
                        res.Headers[header.Key] = string.Join(", ", header.Value);
                if (response.Content != null)
                {
                    byte[] body = response.Content.ReadAsByteArrayAsync().Result;
                    foreach (var header in response.Content.Headers)
                        if (!WebHeaderCollection.IsRestricted(header.Key, true))
                            res.Headers[header.Key] = string.Join(", ", header.Value);
                    if (response.Content.Headers.ContentType != null)
                        res.ContentType = response.Content.Headers.ContentType.ToString();
                    res.ContentLength64 = body.Length;
                    res.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        public void Dispose()
        {
            try
            {
                m_listener.Stop();
                m_listener.Close();
            }
            catch (Exception)
            {
            }
            if (m_webApi != null)
                m_webApi.Dispose();
        }
    }
}
