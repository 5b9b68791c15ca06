namespace OmniCrawler
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelStartUrl = new System.Windows.Forms.Label();
            this.textBoxStartUrl = new System.Windows.Forms.TextBox();
            this.labelLocalFolder = new System.Windows.Forms.Label();
            this.textBoxLocalFolder = new System.Windows.Forms.TextBox();
            this.labelDepthMax = new System.Windows.Forms.Label();
            this.numericUpDownDepthMax = new System.Windows.Forms.NumericUpDown();
            this.checkBoxNoPics = new System.Windows.Forms.CheckBox();
            this.checkBoxNoFonts = new System.Windows.Forms.CheckBox();
            this.checkBoxNoCSS = new System.Windows.Forms.CheckBox();
            this.checkBoxNoScripts = new System.Windows.Forms.CheckBox();
            this.labelAllowedExtensions = new System.Windows.Forms.Label();
            this.textBoxAllowedExtensions = new System.Windows.Forms.TextBox();
            this.buttonStart = new System.Windows.Forms.Button();
            this.buttonAbort = new System.Windows.Forms.Button();
            this.linkLabelSurfstart = new System.Windows.Forms.LinkLabel();
            this.textBoxLog = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDepthMax)).BeginInit();
            this.SuspendLayout();
            // 
            // labelStartUrl
            // 
            this.labelStartUrl.AutoSize = true;
            this.labelStartUrl.Location = new System.Drawing.Point(12, 15);
            this.labelStartUrl.Name = "labelStartUrl";
            this.labelStartUrl.TabIndex = 0;
            this.labelStartUrl.Text = "Start URL:";
            // 
            // textBoxStartUrl
            // 
            this.textBoxStartUrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxStartUrl.Location = new System.Drawing.Point(130, 12);
            this.textBoxStartUrl.Name = "textBoxStartUrl";
            this.textBoxStartUrl.Size = new System.Drawing.Size(498, 20);
            this.textBoxStartUrl.TabIndex = 1;
            this.textBoxStartUrl.Text = "http://";
            // 
            // labelLocalFolder
            // 
            this.labelLocalFolder.AutoSize = true;
            this.labelLocalFolder.Location = new System.Drawing.Point(12, 41);
            this.labelLocalFolder.Name = "labelLocalFolder";
            this.labelLocalFolder.TabIndex = 2;
            this.labelLocalFolder.Text = "Local folder:";
            // 
            // textBoxLocalFolder
            // 
            this.textBoxLocalFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxLocalFolder.Location = new System.Drawing.Point(130, 38);
            this.textBoxLocalFolder.Name = "textBoxLocalFolder";
            this.textBoxLocalFolder.Size = new System.Drawing.Size(498, 20);
            this.textBoxLocalFolder.TabIndex = 3;
            // 
            // labelDepthMax
            // 
            this.labelDepthMax.AutoSize = true;
            this.labelDepthMax.Location = new System.Drawing.Point(12, 67);
            this.labelDepthMax.Name = "labelDepthMax";
            this.labelDepthMax.TabIndex = 4;
            this.labelDepthMax.Text = "Recursive level:";
            // 
            // numericUpDownDepthMax
            // 
            this.numericUpDownDepthMax.Location = new System.Drawing.Point(130, 64);
            this.numericUpDownDepthMax.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownDepthMax.Name = "numericUpDownDepthMax";
            this.numericUpDownDepthMax.Size = new System.Drawing.Size(60, 20);
            this.numericUpDownDepthMax.TabIndex = 5;
            this.numericUpDownDepthMax.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            // 
            // checkBoxNoPics
            // 
            this.checkBoxNoPics.AutoSize = true;
            this.checkBoxNoPics.Location = new System.Drawing.Point(130, 90);
            this.checkBoxNoPics.Name = "checkBoxNoPics";
            this.checkBoxNoPics.TabIndex = 6;
            this.checkBoxNoPics.Text = "No pictures";
            this.checkBoxNoPics.UseVisualStyleBackColor = true;
            // 
            // checkBoxNoFonts
            // 
            this.checkBoxNoFonts.AutoSize = true;
            this.checkBoxNoFonts.Location = new System.Drawing.Point(240, 90);
            this.checkBoxNoFonts.Name = "checkBoxNoFonts";
            this.checkBoxNoFonts.TabIndex = 7;
            this.checkBoxNoFonts.Text = "No fonts";
            this.checkBoxNoFonts.UseVisualStyleBackColor = true;
            // 
            // checkBoxNoCSS
            // 
            this.checkBoxNoCSS.AutoSize = true;
            this.checkBoxNoCSS.Location = new System.Drawing.Point(340, 90);
            this.checkBoxNoCSS.Name = "checkBoxNoCSS";
            this.checkBoxNoCSS.TabIndex = 8;
            this.checkBoxNoCSS.Text = "No CSS";
            this.checkBoxNoCSS.UseVisualStyleBackColor = true;
            // 
            // checkBoxNoScripts
            // 
            this.checkBoxNoScripts.AutoSize = true;
            this.checkBoxNoScripts.Location = new System.Drawing.Point(440, 90);
            this.checkBoxNoScripts.Name = "checkBoxNoScripts";
            this.checkBoxNoScripts.TabIndex = 9;
            this.checkBoxNoScripts.Text = "No scripts";
            this.checkBoxNoScripts.UseVisualStyleBackColor = true;
            // 
            // labelAllowedExtensions
            // 
            this.labelAllowedExtensions.AutoSize = true;
            this.labelAllowedExtensions.Location = new System.Drawing.Point(12, 119);
            this.labelAllowedExtensions.Name = "labelAllowedExtensions";
            this.labelAllowedExtensions.TabIndex = 10;
            this.labelAllowedExtensions.Text = "Allowed extensions:";
            // 
            // textBoxAllowedExtensions
            // 
            this.textBoxAllowedExtensions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxAllowedExtensions.Location = new System.Drawing.Point(130, 116);
            this.textBoxAllowedExtensions.Name = "textBoxAllowedExtensions";
            this.textBoxAllowedExtensions.Size = new System.Drawing.Size(498, 20);
            this.textBoxAllowedExtensions.TabIndex = 11;
            // 
            // buttonStart
            // 
            this.buttonStart.Location = new System.Drawing.Point(130, 145);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(90, 25);
            this.buttonStart.TabIndex = 12;
            this.buttonStart.Text = "Start";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new System.EventHandler(this.ButtonStart_Click);
            // 
            // buttonAbort
            // 
            this.buttonAbort.Enabled = false;
            this.buttonAbort.Location = new System.Drawing.Point(230, 145);
            this.buttonAbort.Name = "buttonAbort";
            this.buttonAbort.Size = new System.Drawing.Size(90, 25);
            this.buttonAbort.TabIndex = 13;
            this.buttonAbort.Text = "Abort";
            this.buttonAbort.UseVisualStyleBackColor = true;
            this.buttonAbort.Click += new System.EventHandler(this.ButtonAbort_Click);
            // 
            // linkLabelSurfstart
            // 
            this.linkLabelSurfstart.AutoSize = true;
            this.linkLabelSurfstart.Location = new System.Drawing.Point(330, 151);
            this.linkLabelSurfstart.Name = "linkLabelSurfstart";
            this.linkLabelSurfstart.TabIndex = 14;
            this.linkLabelSurfstart.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabelSurfstart_LinkClicked);
            // 
            // textBoxLog
            // 
            this.textBoxLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxLog.Location = new System.Drawing.Point(12, 180);
            this.textBoxLog.Multiline = true;
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.ReadOnly = true;
            this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxLog.Size = new System.Drawing.Size(616, 288);
            this.textBoxLog.TabIndex = 15;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.Controls.Add(this.textBoxLog);
            this.Controls.Add(this.linkLabelSurfstart);
            this.Controls.Add(this.buttonAbort);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.textBoxAllowedExtensions);
            this.Controls.Add(this.labelAllowedExtensions);
            this.Controls.Add(this.checkBoxNoScripts);
            this.Controls.Add(this.checkBoxNoCSS);
            this.Controls.Add(this.checkBoxNoFonts);
            this.Controls.Add(this.checkBoxNoPics);
            this.Controls.Add(this.numericUpDownDepthMax);
            this.Controls.Add(this.labelDepthMax);
            this.Controls.Add(this.textBoxLocalFolder);
            this.Controls.Add(this.labelLocalFolder);
            this.Controls.Add(this.textBoxStartUrl);
            this.Controls.Add(this.labelStartUrl);
            this.Name = "MainForm";
            this.Text = "Omni-Crawler";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDepthMax)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelStartUrl;
        private System.Windows.Forms.TextBox textBoxStartUrl;
        private System.Windows.Forms.Label labelLocalFolder;
        private System.Windows.Forms.TextBox textBoxLocalFolder;
        private System.Windows.Forms.Label labelDepthMax;
        private System.Windows.Forms.NumericUpDown numericUpDownDepthMax;
        private System.Windows.Forms.CheckBox checkBoxNoPics;
        private System.Windows.Forms.CheckBox checkBoxNoFonts;
        private System.Windows.Forms.CheckBox checkBoxNoCSS;
        private System.Windows.Forms.CheckBox checkBoxNoScripts;
        private System.Windows.Forms.Label labelAllowedExtensions;
        private System.Windows.Forms.TextBox textBoxAllowedExtensions;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.Button buttonAbort;
        private System.Windows.Forms.LinkLabel linkLabelSurfstart;
        private System.Windows.Forms.TextBox textBoxLog;
    }
}
