using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace OmniCrawler
{
    public partial class MainForm : Form
    {
        // the crawler is created at the first clone and disposed when the window closes,
        // since its Dispose() clears the lists of CrawlerExecute() and disposes the static timeout timer
        private Global.WebCrawler webCrawler = null;

        private bool isCloning = false;
        private bool isUserAbort = false;
        private bool isCloseAsked = false;

        //--------------------------------------------------------------------------
        // CONSTRUCTOR
        public MainForm()
        {
            InitializeComponent();

            // CrawlerExecute() empties the local folder at each clone, thus the default is a folder of its own
            textBoxLocalFolder.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "OmniCrawler");
        }

        //--------------------------------------------------------------------------
        // START
        private void ButtonStart_Click(object sender, EventArgs e)
        {
            isCloning = true;
            isUserAbort = false;
            buttonStart.Enabled = false;
            buttonAbort.Enabled = true;
            textBoxLog.Clear();
            linkLabelSurfstart.Text = "";

            Global.WebCrawler.CrawlerParams crawlerParams = new Global.WebCrawler.CrawlerParams
            {
                Log = ConsoleLog_Append,
                CheckUserAbort = CheckUserAbort,
                startUrl = textBoxStartUrl.Text,
                localRootWindows = textBoxLocalFolder.Text,
                depthMax = (int)numericUpDownDepthMax.Value,
                option_noPics = checkBoxNoPics.Checked,
                option_noFonts = checkBoxNoFonts.Checked,
                option_noCSS = checkBoxNoCSS.Checked,
                option_noScripts = checkBoxNoScripts.Checked,
                option_allowedExtensions = textBoxAllowedExtensions.Text
            };
            if (webCrawler == null) webCrawler = new Global.WebCrawler();
            webCrawler.CrawlerExecute(crawlerParams);      // pumps the messages of this window until the clone is done

            linkLabelSurfstart.Text = Global.WebCrawler.localSurfstartWindows;
            buttonStart.Enabled = true;
            buttonAbort.Enabled = false;
            isCloning = false;

            if (isCloseAsked) Close();       // the user closed the window during the clone
        }

        //--------------------------------------------------------------------------
        // ABORT
        private void ButtonAbort_Click(object sender, EventArgs e)
        {
            isUserAbort = true;
        }
        private bool CheckUserAbort()
        {
            return isUserAbort;
        }

        //--------------------------------------------------------------------------
        // CONSOLE LOG - APPEND
        private void ConsoleLog_Append(string outputLine)
        {
            textBoxLog.AppendText(outputLine);
        }

        //--------------------------------------------------------------------------
        // SURF START LINK
        private void LinkLabelSurfstart_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Mono's shell execute doesn't reach xdg-open on Linux, thus ask for it by name
            if (Environment.OSVersion.Platform == PlatformID.Unix) Process.Start("xdg-open", linkLabelSurfstart.Text);
            else Process.Start(linkLabelSurfstart.Text);
        }

        //--------------------------------------------------------------------------
        // CLOSE
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!isCloning) return;
            isUserAbort = true;         // stop the running clone first, the window closes when it is done
            isCloseAsked = true;
            e.Cancel = true;
        }
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (webCrawler != null) webCrawler.Dispose();
        }
    }
}
