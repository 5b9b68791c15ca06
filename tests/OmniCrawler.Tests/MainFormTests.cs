/*
 * Drives MainForm the way a user would. It fills the start URL and folder boxes, found by control
 * name, then clicks Start. The click returns only after the clone, because the handler runs
 * CrawlerExecute directly. The test then checks the stored files, the log, the surf link and that
 * Start is enabled again.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace OmniCrawler.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void Start_ClonesSiteIntoFolder_LogsDone_ShowsSurfLink()
        {
            TestSite.Start();
            using (MainForm form = new MainForm())      // as Program.Main makes it
            {
                // PerformClick raises Click only for a button that can be selected, and that needs
                // a visible form.
                form.Show();
                form.Controls["textBoxStartUrl"].Text = TestSite.Url;
                form.Controls["textBoxLocalFolder"].Text = TestSite.Folder;

                ((Button)form.Controls["buttonStart"]).PerformClick();

                Assert.True(File.Exists(Path.Combine(TestSite.Host, "index.html")));
                Assert.True(File.Exists(Path.Combine(TestSite.Host, "css", "style.css")));
                Assert.True(File.Exists(Path.Combine(TestSite.Host, "img", "bg.png")));
                Assert.True(File.Exists(Path.Combine(TestSite.Host, "MyPage404ext.html")));
                Assert.True(File.Exists(Path.Combine(TestSite.Host, "MyPage404int.html")));
                Assert.Contains("\t/index.html", form.Controls["textBoxLog"].Text);
                Assert.Contains("Done!", form.Controls["textBoxLog"].Text);
                // The link text is a URI, and its local path must be the stored start page.
                Assert.Equal(Path.Combine(TestSite.Host, "index.html"), new Uri(form.Controls["linkLabelSurfstart"].Text).LocalPath);
                Assert.True(form.Controls["buttonStart"].Enabled);
                form.Close();
            }
        }
    }
}
