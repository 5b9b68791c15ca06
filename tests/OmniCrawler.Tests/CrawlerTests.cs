/*
 * Runs the crawler against the local test site and checks which files get stored and how their
 * links are rewritten. Clone starts the listener, fills in every parameter a test leaves unset,
 * sends the log into a shared StringBuilder and calls CrawlerExecute, which returns only when the
 * clone is done. Stored and Read then look up paths under the host folder. xUnit makes a new
 * instance for each test, so each test starts with an empty log.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace OmniCrawler.Tests
{
    public class CrawlerTests
    {
        private readonly StringBuilder log = new StringBuilder();

        //--------------------------------------------------------------------------
        // CLONE THE TEST SITE THROUGH CrawlerExecute, AS THE WINDOW CALLS IT
        private void Clone(Global.WebCrawler.CrawlerParams crawlerParams)
        {
            TestSite.Start();
            // Gives CrawlerExecute the same kind of synchronization context it has when the
            // window's Click handler calls it.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // The log is always replaced, so the abort test can read what the crawler has written
            // so far.
            crawlerParams.Log = outputLine => log.Append(outputLine);
            if (crawlerParams.CheckUserAbort == null) crawlerParams.CheckUserAbort = () => false;
            if (crawlerParams.startUrl == null) crawlerParams.startUrl = TestSite.Url;
            // The folder is always forced, so stored files land under TestSite.Host, where Stored
            // and Read look.
            crawlerParams.localRootWindows = TestSite.Folder;
            if (crawlerParams.option_allowedExtensions == null) crawlerParams.option_allowedExtensions = "";
            new Global.WebCrawler().CrawlerExecute(crawlerParams);
        }
        private static bool Stored(string path)
        {
            return File.Exists(Path.Combine(TestSite.Host, path));
        }
        private static string Read(string path)
        {
            return File.ReadAllText(Path.Combine(TestSite.Host, path));
        }

        /// <summary>
        /// Both start URLs must give the same result, because Read always looks in the same host
        /// folder, whose name has no port in it.
        /// </summary>
        [Theory]
        [InlineData(TestSite.Url)]
        [InlineData(TestSite.UrlPort8080)]      // same local folder and offline links
        public void Convert_LinksForOfflineSurfing(string startUrl)
        {
            Clone(new Global.WebCrawler.CrawlerParams { depthMax = 3, startUrl = startUrl });

            string index = Read("index.html");
            // The "blog/" link is expected to become the index file that the test site serves in
            // that folder.
            Assert.Contains("href=\"blog/index.htm\"", index);          // index file found by probing
            Assert.Contains("href=\"MyPage404int.html\">missing", index);
            Assert.Contains("href=\"MyPage404ext.html\">ext", index);
            Assert.Contains("href=\"mailto:a@b.c\"", index);
            Assert.Contains("href=\"javascript:void(0)\"", index);
            Assert.Contains("href=\"page2.html\"", index);
            Assert.Contains("href=\"my%20file.html\">encoded", index);    // stored under its unescaped name
            Assert.True(Stored("my file.html"));
            Assert.True(Stored("odd.html"));                                // charset unknown to the runtime
            // deep.html sits in "sub/", so the link to the unstored level-4 page must climb one
            // folder to reach the local not-found page.
            Assert.Contains("href=\"../MyPage404int.html\">4", Read("sub/deep.html"));   // level 4 isn't stored
            Assert.Contains("url(\"../img/bg.png\")", Read("css/style.css"));
        }

        [Fact]
        public void DepthMax_LimitsPagesOnly()
        {
            // With depthMax 2, page2 (level 2) is stored but its link to deep.html (level 3) is
            // not followed. The style sheet and picture at level 3 are still expected.
            Clone(new Global.WebCrawler.CrawlerParams { depthMax = 2 });

            Assert.True(Stored("page2.html"));
            Assert.False(Stored("sub/deep.html"));          // page at level 3
            Assert.True(Stored("css/page2.css"));           // style sheet and picture at level 3
            Assert.True(Stored("img/bg.png"));
        }

        [Fact]
        public void Options_NoPicsFontsCSSScripts_SkipEachKind()
        {
            // Even with every skip option set, HTML pages are still expected to be stored.
            Clone(new Global.WebCrawler.CrawlerParams { depthMax = 3, option_noPics = true, option_noFonts = true, option_noCSS = true, option_noScripts = true });

            Assert.True(Stored("page2.html"));
            Assert.False(Stored("img/logo.png"));
            Assert.False(Stored("fonts/f.woff"));
            Assert.False(Stored("css/style.css"));
            Assert.False(Stored("js/app.js"));
        }

        [Fact]
        public void AllowedExtensions_StoreOnlyFilesSoNamed()
        {
            // The extensions are separated by spaces and must match exactly: ".htm" is not
            // ".html", so blog/index.htm is not stored.
            Clone(new Global.WebCrawler.CrawlerParams { depthMax = 3, option_allowedExtensions = ".html .css" });

            Assert.True(Stored("index.html"));
            Assert.True(Stored("css/style.css"));
            Assert.False(Stored("blog/index.htm"));
            Assert.False(Stored("js/app.js"));
            Assert.False(Stored("img/logo.png"));
        }

        [Fact]
        public void Abort_StopsClone_LogsAbortedByUser()
        {
            // Abort is requested as soon as the log text contains "00001".
            Clone(new Global.WebCrawler.CrawlerParams { depthMax = 3, CheckUserAbort = () => log.ToString().Contains("00001") });

            // The $ means the log must end with the file count and seconds, following the abort
            // line.
            Assert.Matches("\r\nAborted by user!\r\n\r\n1 files, .* seconds$", log.ToString());
            Assert.False(Stored("sub/deep.html"));
        }
    }
}
