using System.ComponentModel;
using System.Windows.Forms;

namespace RatingsIV
{
    using System.Drawing;
    using System;

    partial class FormMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            DataGridViewCellStyle headerCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle ratingCellStyle = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMain));
            this.menuStrip1 = new MenuStrip();
            this.tsmiFile = new ToolStripMenuItem();
            this.tsmiExportCSV = new ToolStripMenuItem();
            this.tsmiExportAllRaces = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.tsmiExportAllRacesSingleFile = new ToolStripMenuItem();
            this.tsmiExportWithExtending = new ToolStripMenuItem();
            this.tssFile = new ToolStripSeparator();
            this.tsmiExit = new ToolStripMenuItem();
            this.tsmiHelp = new ToolStripMenuItem();
            this.tsmiAbout = new ToolStripMenuItem();
            this.statusStrip1 = new StatusStrip();
            this.tspbProcessProgress = new ToolStripProgressBar();
            this.tsssStatusMessage = new ToolStripStatusLabel();
            this.tsslReload = new ToolStripStatusLabel();
            this.tlpMain = new TableLayoutPanel();
            this.lDate = new Label();
            this.cbDate = new ComboBox();
            this.dgvResults = new DataGridView();
            this.ColumnTabNo = new DataGridViewTextBoxColumn();
            this.ColumnForm = new DataGridViewTextBoxColumn();
            this.ColumnHorse = new DataGridViewTextBoxColumn();
            this.ColumnRating = new DataGridViewTextBoxColumn();
            this.cbTracks = new ComboBox();
            this.lTrack = new Label();
            this.lRace = new Label();
            this.cbRaces = new ComboBox();
            this.lRaceInfo = new Label();
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.tlpMain.SuspendLayout();
            ((ISupportInitialize)(this.dgvResults)).BeginInit();
            this.SuspendLayout();

            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.tsmiFile,
            this.tsmiHelp});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(443, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // tsmiFile
            // 
            this.tsmiFile.DropDownItems.AddRange(new ToolStripItem[] {
            this.tsmiExportCSV,
            this.tsmiExportAllRaces,
            this.toolStripSeparator1,
            this.tsmiExportAllRacesSingleFile,
            this.tsmiExportWithExtending,
            this.tssFile,
            this.tsmiExit});
            this.tsmiFile.Name = "tsmiFile";
            this.tsmiFile.Size = new Size(37, 20);
            this.tsmiFile.Text = "File";
            // 
            // tsmiExportCSV
            // 
            this.tsmiExportCSV.Enabled = false;
            this.tsmiExportCSV.Name = "tsmiExportCSV";
            this.tsmiExportCSV.Size = new Size(299, 22);
            this.tsmiExportCSV.Text = "Export Race to CSV...";
            this.tsmiExportCSV.Click += new System.EventHandler(this.tsmiExportCSV_Click);
            // 
            // tsmiExportAllRaces
            // 
            this.tsmiExportAllRaces.Enabled = false;
            this.tsmiExportAllRaces.Name = "tsmiExportAllRaces";
            this.tsmiExportAllRaces.Size = new Size(299, 22);
            this.tsmiExportAllRaces.Text = "Export All Races to CSV...";
            this.tsmiExportAllRaces.Click += new System.EventHandler(this.tsmiExportAllRaces_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(296, 6);
            // 
            // tsmiExportAllRacesSingleFile
            // 
            this.tsmiExportAllRacesSingleFile.Enabled = false;
            this.tsmiExportAllRacesSingleFile.Name = "tsmiExportAllRacesSingleFile";
            this.tsmiExportAllRacesSingleFile.Size = new Size(299, 22);
            this.tsmiExportAllRacesSingleFile.Text = "Export All Races to Single CSV...";
            this.tsmiExportAllRacesSingleFile.Click += new System.EventHandler(this.tsmiExportAllRacesSingleFile_Click);
            // 
            // tsmiExportWithExtending
            // 
            this.tsmiExportWithExtending.Enabled = false;
            this.tsmiExportWithExtending.Name = "tsmiExportWithExtending";
            this.tsmiExportWithExtending.Size = new Size(299, 22);
            this.tsmiExportWithExtending.Text = "Export All Races to Single CSV(extending)...";
            this.tsmiExportWithExtending.Click += new System.EventHandler(this.tsmiExportWithExtending_Click);
            // 
            // tssFile
            // 
            this.tssFile.Name = "tssFile";
            this.tssFile.Size = new Size(296, 6);
            // 
            // tsmiExit
            // 
            this.tsmiExit.Name = "tsmiExit";
            this.tsmiExit.Size = new Size(299, 22);
            this.tsmiExit.Text = "Exit";
            this.tsmiExit.Click += new System.EventHandler(this.tsmiExit_Click);
            // 
            // tsmiHelp
            // 
            this.tsmiHelp.DropDownItems.AddRange(new ToolStripItem[] {
            this.tsmiAbout});
            this.tsmiHelp.Name = "tsmiHelp";
            this.tsmiHelp.Size = new Size(44, 20);
            this.tsmiHelp.Text = "Help";
            // 
            // tsmiAbout
            // 
            this.tsmiAbout.Name = "tsmiAbout";
            this.tsmiAbout.Size = new Size(107, 22);
            this.tsmiAbout.Text = "About";
            this.tsmiAbout.Click += new System.EventHandler(this.tsmiAbout_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
            this.tspbProcessProgress,
            this.tsssStatusMessage,
            this.tsslReload});
            this.statusStrip1.Location = new Point(0, 532);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(443, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // tspbProcessProgress
            // 
            this.tspbProcessProgress.Name = "tspbProcessProgress";
            this.tspbProcessProgress.Size = new Size(70, 18);
            this.tspbProcessProgress.Visible = false;
            // 
            // tsssStatusMessage
            // 
            this.tsssStatusMessage.Margin = new Padding(10, 3, 0, 2);
            this.tsssStatusMessage.Name = "tsssStatusMessage";
            this.tsssStatusMessage.Size = new Size(88, 17);
            this.tsssStatusMessage.Text = "Status Message";
            // 
            // tsslReload
            // 
            this.tsslReload.BorderSides = ToolStripStatusLabelBorderSides.All;
            this.tsslReload.Margin = new Padding(20, 3, 0, 2);
            this.tsslReload.Name = "tsslReload";
            this.tsslReload.Padding = new Padding(15, 0, 0, 0);
            this.tsslReload.Size = new Size(62, 19);
            this.tsslReload.Text = "Reload";
            this.tsslReload.Visible = false;
            this.tsslReload.Click += new System.EventHandler(this.tsslReload_Click);
            // 
            // tlpMain
            // 
            this.tlpMain.ColumnCount = 2;
            this.tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 48F));
            this.tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tlpMain.Controls.Add(this.lDate, 0, 0);
            this.tlpMain.Controls.Add(this.cbDate, 1, 0);
            this.tlpMain.Controls.Add(this.dgvResults, 0, 4);
            this.tlpMain.Controls.Add(this.cbTracks, 1, 1);
            this.tlpMain.Controls.Add(this.lTrack, 0, 1);
            this.tlpMain.Controls.Add(this.lRace, 0, 2);
            this.tlpMain.Controls.Add(this.cbRaces, 1, 2);
            this.tlpMain.Controls.Add(this.lRaceInfo, 0, 3);
            this.tlpMain.Dock = DockStyle.Fill;
            this.tlpMain.Location = new Point(0, 24);
            this.tlpMain.Name = "tlpMain";
            this.tlpMain.RowCount = 5;
            this.tlpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            this.tlpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            this.tlpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            this.tlpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            this.tlpMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tlpMain.Size = new Size(443, 508);
            this.tlpMain.TabIndex = 3;
            // 
            // lDate
            // 
            this.lDate.Anchor = AnchorStyles.Left;
            this.lDate.AutoSize = true;
            this.lDate.Location = new Point(3, 7);
            this.lDate.Name = "lDate";
            this.lDate.Size = new Size(30, 13);
            this.lDate.TabIndex = 6;
            this.lDate.Text = "Date";
            // 
            // cbDate
            // 
            this.cbDate.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.cbDate.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbDate.Enabled = false;
            this.cbDate.FormattingEnabled = true;
            this.cbDate.Items.AddRange(new object[] {
            "Today",
            "Tomorrow"});
            this.cbDate.Location = new Point(51, 3);
            this.cbDate.Name = "cbDate";
            this.cbDate.Size = new Size(389, 21);
            this.cbDate.TabIndex = 1;
            this.cbDate.SelectedIndexChanged += new System.EventHandler(this.cbDate_SelectedIndexChanged);
            // 
            // dgvResults
            // 
            this.dgvResults.AllowUserToAddRows = false;
            this.dgvResults.AllowUserToDeleteRows = false;
            this.dgvResults.AllowUserToResizeRows = false;
            this.dgvResults.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            headerCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            headerCellStyle.BackColor = SystemColors.Control;
            headerCellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            headerCellStyle.ForeColor = SystemColors.WindowText;
            headerCellStyle.SelectionBackColor = SystemColors.Highlight;
            headerCellStyle.SelectionForeColor = SystemColors.HighlightText;
            headerCellStyle.WrapMode = DataGridViewTriState.True;
            this.dgvResults.ColumnHeadersDefaultCellStyle = headerCellStyle;
            this.dgvResults.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvResults.Columns.AddRange(new DataGridViewColumn[] {
            this.ColumnTabNo,
            this.ColumnForm,
            this.ColumnHorse,
            this.ColumnRating});
            this.tlpMain.SetColumnSpan(this.dgvResults, 2);
            cellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            cellStyle.BackColor = SystemColors.Window;
            cellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            cellStyle.ForeColor = SystemColors.ControlText;
            cellStyle.SelectionBackColor = Color.LightBlue;
            cellStyle.SelectionForeColor = SystemColors.ControlText;
            cellStyle.WrapMode = DataGridViewTriState.False;
            this.dgvResults.DefaultCellStyle = cellStyle;
            this.dgvResults.Dock = DockStyle.Fill;
            this.dgvResults.Location = new Point(3, 115);
            this.dgvResults.Name = "dgvResults";
            this.dgvResults.ReadOnly = true;
            this.dgvResults.RowHeadersVisible = false;
            this.dgvResults.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvResults.Size = new Size(437, 390);
            this.dgvResults.TabIndex = 1;
            // 
            // ColumnTabNo
            // 
            this.ColumnTabNo.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.ColumnTabNo.HeaderText = "Tab No";
            this.ColumnTabNo.Name = "ColumnTabNo";
            this.ColumnTabNo.ReadOnly = true;
            this.ColumnTabNo.Width = 70;
            // 
            // ColumnForm
            // 
            this.ColumnForm.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.ColumnForm.HeaderText = "Form";
            this.ColumnForm.Name = "ColumnForm";
            this.ColumnForm.ReadOnly = true;
            // 
            // ColumnHorse
            // 
            this.ColumnHorse.HeaderText = "Horse";
            this.ColumnHorse.Name = "ColumnHorse";
            this.ColumnHorse.ReadOnly = true;
            // 
            // ColumnRating
            // 
            this.ColumnRating.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            ratingCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            ratingCellStyle.Format = "N0";
            ratingCellStyle.NullValue = null;
            this.ColumnRating.DefaultCellStyle = ratingCellStyle;
            this.ColumnRating.HeaderText = "Rating";
            this.ColumnRating.Name = "ColumnRating";
            this.ColumnRating.ReadOnly = true;
            // 
            // cbTracks
            // 
            this.cbTracks.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.cbTracks.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbTracks.Enabled = false;
            this.cbTracks.FormattingEnabled = true;
            this.cbTracks.Location = new Point(51, 31);
            this.cbTracks.Name = "cbTracks";
            this.cbTracks.Size = new Size(389, 21);
            this.cbTracks.TabIndex = 3;
            this.cbTracks.SelectedIndexChanged += new System.EventHandler(this.cbTracks_SelectedIndexChanged);
            // 
            // lTrack
            // 
            this.lTrack.Anchor = AnchorStyles.Left;
            this.lTrack.AutoSize = true;
            this.lTrack.Location = new Point(3, 35);
            this.lTrack.Name = "lTrack";
            this.lTrack.Size = new Size(35, 13);
            this.lTrack.TabIndex = 2;
            this.lTrack.Text = "Track";
            // 
            // lRace
            // 
            this.lRace.Anchor = AnchorStyles.Left;
            this.lRace.AutoSize = true;
            this.lRace.Location = new Point(3, 63);
            this.lRace.Name = "lRace";
            this.lRace.Size = new Size(33, 13);
            this.lRace.TabIndex = 4;
            this.lRace.Text = "Race";
            // 
            // cbRaces
            // 
            this.cbRaces.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.cbRaces.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbRaces.Enabled = false;
            this.cbRaces.FormattingEnabled = true;
            this.cbRaces.Location = new Point(51, 59);
            this.cbRaces.Name = "cbRaces";
            this.cbRaces.Size = new Size(389, 21);
            this.cbRaces.TabIndex = 5;
            this.cbRaces.SelectedIndexChanged += new System.EventHandler(this.cbRaces_SelectedIndexChanged);
            this.lRaceInfo.Anchor = AnchorStyles.Left;
            this.lRaceInfo.AutoSize = true;
            this.tlpMain.SetColumnSpan(this.lRaceInfo, 2);
            this.lRaceInfo.Location = new Point(3, 91);
            this.lRaceInfo.Name = "lRaceInfo";
            this.lRaceInfo.Size = new Size(269, 13);
            this.lRaceInfo.TabIndex = 4;
            this.lRaceInfo.Text = "Distance: 2000 metres. Class R-64 Prizemoney: $17500";
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(443, 554);
            this.Controls.Add(this.tlpMain);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormMain";
            this.Text = "IV Ratings v.1.0";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            ((ISupportInitialize)(this.dgvResults)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private MenuStrip menuStrip1;
        private ToolStripMenuItem tsmiFile;
        private ToolStripMenuItem tsmiExit;
        private ToolStripMenuItem tsmiHelp;
        private ToolStripMenuItem tsmiAbout;
        private ToolStripSeparator tssFile;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel tsssStatusMessage;
        private ToolStripStatusLabel tsslReload;
        private ToolStripProgressBar tspbProcessProgress;
        private TableLayoutPanel tlpMain;
        private Label lTrack;
        private ComboBox cbTracks;
        private Label lRace;
        private ComboBox cbRaces;
        private Label lDate;
        private ComboBox cbDate;
        private ToolStripMenuItem tsmiExportCSV;
        private DataGridView dgvResults;
        private ToolStripMenuItem tsmiExportAllRaces;
        private Label lRaceInfo;
        private DataGridViewTextBoxColumn ColumnTabNo;
        private DataGridViewTextBoxColumn ColumnForm;
        private DataGridViewTextBoxColumn ColumnHorse;
        private DataGridViewTextBoxColumn ColumnRating;
        private ToolStripMenuItem tsmiExportAllRacesSingleFile;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem tsmiExportWithExtending;
    }
}
