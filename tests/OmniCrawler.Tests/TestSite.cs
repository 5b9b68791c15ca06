/*
 * Serves a fixed set of in-memory files over HttpListener on two prefixes, giving the crawler
 * tests a known site. Start runs once per test process and leaves a background thread in Serve.
 * That thread answers each request by looking up its raw path exactly, or sends 404. Folder and
 * Host tell the tests where the crawler's output is expected.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

// the crawler's state is static: no test runs in parallel with another
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OmniCrawler.Tests
{
    //--------------------------------------------------------------------------
    // TEST SITE ON http://127.0.0.1/ AND http://127.0.0.1:8080/ (the crawler names the local folder after the host without port)
    //
    // level 1: /index.html   level 2: /page2.html, /blog/ (only index.htm), /missing.html (404), /my%20file.html, /odd.html (unknown charset)
    // level 3: /sub/deep.html   level 4: /sub/deeper.html
    internal static class TestSite
    {
        internal const string Url = "http://127.0.0.1/";
        internal const string UrlPort8080 = "http://127.0.0.1:8080/";
        internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "OmniCrawler.Tests");
        internal static readonly string Host = Path.Combine(Folder, "127.0.0.1");

        /// <summary>
        /// Keys are raw request paths, escapes included, so "/my%20file.html" matches only the
        /// escaped request. Values hold the content type, then the body text.
        /// </summary>
        private static readonly Dictionary<string, string[]> files = new Dictionary<string, string[]>
        {
            { "/index.html", new[] { "text/html; charset=utf-8",
                "<html><head><link href=\"css/style.css\" rel=\"stylesheet\"><script src=\"js/app.js\"></script></head><body>" +
                "<img src=\"img/logo.png\"><a href=\"page2.html\">2</a><a href=\"blog/\">blog</a><a href=\"missing.html\">missing</a>" +
                "<a href=\"http://example.org/x.html\">ext</a><a href=\"mailto:a@b.c\">mail</a><a href=\"javascript:void(0)\">js</a>" +
                "<a href=\"fonts/f.woff\">font</a><a href=\"my%20file.html\">encoded</a><a href=\"odd.html\">odd</a></body></html>" } },
            { "/my%20file.html", new[] { "text/html; charset=utf-8", "<html>my file</html>" } },
            { "/odd.html", new[] { "text/html; charset=no-such-charset", "<html>odd</html>" } },
            { "/page2.html", new[] { "text/html; charset=utf-8", "<html><link href=\"css/page2.css\" rel=\"stylesheet\"><a href=\"sub/deep.html\">3</a></html>" } },
            { "/sub/deep.html", new[] { "text/html; charset=utf-8", "<html><a href=\"deeper.html\">4</a></html>" } },
            { "/sub/deeper.html", new[] { "text/html; charset=utf-8", "<html>level 4</html>" } },
            { "/blog/index.htm", new[] { "text/html; charset=utf-8", "<html><a href=\"../index.html\">home</a></html>" } },
            { "/css/style.css", new[] { "text/css; charset=utf-8", "body { background: url(\"../img/bg.png\"); }" } },
            { "/css/page2.css", new[] { "text/css; charset=utf-8", "p { color: red; }" } },
            { "/js/app.js", new[] { "application/javascript; charset=utf-8", "var a = 1;" } },
            { "/img/logo.png", new[] { "image/png", "PNG logo" } },
            { "/img/bg.png", new[] { "image/png", "PNG bg" } },
            { "/fonts/f.woff", new[] { "font/woff", "WOFF" } },
        };

        private static HttpListener listener;

        internal static void Start()
        {
            // The listener is static and never stopped, so later calls reuse the first one.
            if (listener != null) return;
            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Prefixes.Add(UrlPort8080);
            listener.Start();
            // The thread is a background thread, so the test process can exit while Serve is
            // blocked waiting for a request.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private static void Serve()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerResponse response = context.Response;
                string[] file;
                // RawUrl keeps any query string, so a request with one gets 404.
                if (!files.TryGetValue(context.Request.RawUrl, out file))
                {
                    response.StatusCode = 404;
                    response.Close();
                    continue;
                }
                // Bodies are always sent as UTF-8, whatever charset the content type names;
                // odd.html names an unknown one.
                byte[] body = Encoding.UTF8.GetBytes(file[1]);
                response.ContentType = file[0];
                // The length is set before the method check, so a HEAD reply still carries it.
                response.ContentLength64 = body.Length;
                // Only GET gets a body; other methods get the headers alone.
                if (context.Request.HttpMethod == "GET") response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
        }
    }
}
