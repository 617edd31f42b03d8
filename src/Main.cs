/*
 * Windows Forms window that drives a two-phase job on a shared Working object: downloading SVG
 * nodes from a chosen web site, then converting a folder of SVGs into a XAML resource file. The
 * user picks a site, source folder, destination file and prefix, and each change handler pushes
 * the value into _dossier and into Settings.Default. The phase buttons run the job on a
 * BackgroundWorker, and _dossier's messages are forwarded through ReportProgress so the UI thread
 * can colour them into the log, count errors and move the progress bar. Three text files in the
 * working directory hold the history of the dropdowns; clicking a label opens one of them and
 * starts a FileSystemWatcher that reloads the matching dropdown when the file is saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using HtmlAgilityPack;
using MetroLightKit.ConvertSvg.Properties;

namespace MetroLightKit.ConvertSvg
{
    public class Main : System.Windows.Forms.Form
    {
        ///<summary>
        /// Source Directory
        ///</summary>
        private const string SourceCombo = ".\\_source.txt";

        ///<summary>
        /// Destination XamlResource
        ///</summary>
        private const string DestinationCombo = ".\\_destination.txt";

        ///<summary>
        /// SvgSite
        ///</summary>
        private const string SiteCombo = ".\\_site.txt";

        /// <summary>
        /// Designer components
        /// </summary>
        private IContainer components = null;

        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private Button btDestination;
        private Button btSource;
        private Label lbSvgSite;
        private Button btOpenSource;
        private Button btOpenDestination;
        private ComboBox cbSources;
        private FlowLayoutPanel flowLayoutPanel1;
        /// <summary>
        /// Log box. Its selection font and colour are set before each append, so every message line
        /// keeps its own style.
        /// </summary>
        private RichTextBox rtbSortieTraitements;
        private TableLayoutPanel tableLayoutPanel3;
        /// <summary>
        /// Keeps the default 0 to 100 range, so the Percent of each message must stay inside it.
        /// </summary>
        private ProgressBar pbartraitements;
        private Label lbTraitements;
        private TableLayoutPanel tableLayoutPanel4;
        private Button btPhase1;
        private Button btPhase2;
        private Button btCancel;
        private ComboBox cbSites;
        private ComboBox cbDestination;
        private TextBox tbXpathSvg;
        private TextBox tbXpathName;
        private Label lbPrefix;
        private TextBox tbPrefix;
        private TableLayoutPanel tableLayoutPanel5;
        private TableLayoutPanel tableLayoutPanel6;
        private TableLayoutPanel tableLayoutPanel7;
        private Label label1;
        private Label label2;
        private Label lbSvgDirectory;
        private Label lbDestination;
        private LinkLabel linkLabel1;

        /// <summary>
        /// Manager BackgroundWorker
        /// </summary>
        private readonly BackgroundWorker _bgWorker = new BackgroundWorker();

        /// <summary>
        /// Gestionnaire de synchronisation des fichiers *.txt
        /// </summary>
        private readonly FileSystemWatcher _fsWatch = new FileSystemWatcher(".","_*.txt");

        /// <summary>
        /// Folder etreatment
        /// </summary>
        private Working _dossier;

        /// <summary>
        /// Number of errors during treatments
        /// </summary>
        private int _nbErrors;

        /// <summary>
        /// Constructor principal
        /// </summary>
        public Main()
        {
            // Must run first, because every line below, and the handlers called from
            // LoadProperties, touch controls it creates.
            InitializeComponent();

            // Created before LoadProperties, because the change handlers it triggers write into
            // _dossier and would fail on a null reference.
            _dossier = new Working();
            // Messages raised by _dossier during a phase arrive here on the worker thread and are
            // relayed to the UI thread.
            _dossier.ReturnMessageWorker +=DossierReturnMessageWorker;

            // ReportProgress throws InvalidOperationException unless this is true, so
            // DossierReturnMessageWorker depends on it.
            _bgWorker.WorkerReportsProgress = true;
            _bgWorker.WorkerSupportsCancellation = true;
            _bgWorker.DoWork += BgWorker_DoWork;
            _bgWorker.RunWorkerCompleted += BgWorker_RunWorkerCompleted;
            _bgWorker.ProgressChanged += BgWorker_ProgressChanged;

            // Cancel stays disabled until InitWorking starts a phase, and RunWorkerCompleted
            // disables it again.
            btCancel.Enabled = false;

            LoadProperties();
        }

        /// <summary>
        /// Release resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Build the form controls
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.lbSvgDirectory = new Label();
            this.btDestination = new Button();
            this.lbDestination = new Label();
            this.btSource = new Button();
            this.btOpenSource = new Button();
            this.btOpenDestination = new Button();
            this.cbSources = new ComboBox();
            this.cbDestination = new ComboBox();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.lbPrefix = new Label();
            this.tbPrefix = new TextBox();
            this.rtbSortieTraitements = new RichTextBox();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.pbartraitements = new ProgressBar();
            this.lbTraitements = new Label();
            this.tableLayoutPanel4 = new TableLayoutPanel();
            this.btPhase1 = new Button();
            this.btPhase2 = new Button();
            this.btCancel = new Button();
            this.tableLayoutPanel5 = new TableLayoutPanel();
            this.lbSvgSite = new Label();
            this.tableLayoutPanel6 = new TableLayoutPanel();
            this.cbSites = new ComboBox();
            this.tableLayoutPanel7 = new TableLayoutPanel();
            this.tbXpathSvg = new TextBox();
            this.tbXpathName = new TextBox();
            this.label1 = new Label();
            this.label2 = new Label();
            this.linkLabel1 = new LinkLabel();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.tableLayoutPanel6.SuspendLayout();
            this.tableLayoutPanel7.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.rtbSortieTraitements, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel4, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel5, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 6;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 60F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 65F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Size = new Size(754, 468);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 4;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.lbSvgDirectory, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.btDestination, 2, 1);
            this.tableLayoutPanel2.Controls.Add(this.lbDestination, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.btSource, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.btOpenSource, 3, 0);
            this.tableLayoutPanel2.Controls.Add(this.btOpenDestination, 3, 1);
            this.tableLayoutPanel2.Controls.Add(this.cbSources, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.cbDestination, 1, 1);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(3, 63);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel2.Size = new Size(748, 59);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // lbSvgDirectory
            // 
            this.lbSvgDirectory.AutoSize = true;
            this.lbSvgDirectory.Cursor = Cursors.Hand;
            this.lbSvgDirectory.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Underline, GraphicsUnit.Point, 0);
            this.lbSvgDirectory.ForeColor = Color.Blue;
            this.lbSvgDirectory.Location = new Point(3, 5);
            this.lbSvgDirectory.Margin = new Padding(3, 5, 3, 0);
            this.lbSvgDirectory.Name = "lbSvgDirectory";
            this.lbSvgDirectory.Size = new Size(74, 13);
            this.lbSvgDirectory.TabIndex = 10;
            this.lbSvgDirectory.Text = "SVG Directory";
            this.lbSvgDirectory.Click += new EventHandler(this.lbSvgDirectory_Click);
            // 
            // btDestination
            // 
            this.btDestination.Location = new Point(589, 33);
            this.btDestination.Name = "btDestination";
            this.btDestination.Size = new Size(75, 23);
            this.btDestination.TabIndex = 5;
            this.btDestination.Text = "Browse";
            this.btDestination.UseVisualStyleBackColor = true;
            this.btDestination.Click += new EventHandler(this.btDestination_Click);
            // 
            // lbDestination
            // 
            this.lbDestination.AutoSize = true;
            this.lbDestination.Cursor = Cursors.Hand;
            this.lbDestination.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Underline, GraphicsUnit.Point, 0);
            this.lbDestination.ForeColor = Color.Blue;
            this.lbDestination.Location = new Point(3, 35);
            this.lbDestination.Margin = new Padding(3, 5, 3, 0);
            this.lbDestination.Name = "lbDestination";
            this.lbDestination.Size = new Size(79, 13);
            this.lbDestination.TabIndex = 3;
            this.lbDestination.Text = "Resource Xaml";
            this.lbDestination.Click += new EventHandler(this.lbDestination_Click);
            // 
            // btSource
            // 
            this.btSource.Location = new Point(589, 3);
            this.btSource.Name = "btSource";
            this.btSource.Size = new Size(75, 23);
            this.btSource.TabIndex = 2;
            this.btSource.Text = "Browse";
            this.btSource.UseVisualStyleBackColor = true;
            this.btSource.Click += new EventHandler(this.btSource_Click);
            // 
            // btOpenSource
            // 
            this.btOpenSource.Location = new Point(670, 3);
            this.btOpenSource.Name = "btOpenSource";
            this.btOpenSource.Size = new Size(75, 23);
            this.btOpenSource.TabIndex = 6;
            this.btOpenSource.Text = "Open";
            this.btOpenSource.UseVisualStyleBackColor = true;
            this.btOpenSource.Click += new EventHandler(this.btOpenSource_Click);
            // 
            // btOpenDestination
            // 
            this.btOpenDestination.Location = new Point(670, 33);
            this.btOpenDestination.Name = "btOpenDestination";
            this.btOpenDestination.Size = new Size(75, 23);
            this.btOpenDestination.TabIndex = 7;
            this.btOpenDestination.Text = "Open";
            this.btOpenDestination.UseVisualStyleBackColor = true;
            this.btOpenDestination.Click += new EventHandler(this.btOpenDestination_Click);
            // 
            // cbSources
            // 
            this.cbSources.Dock = DockStyle.Fill;
            this.cbSources.FormattingEnabled = true;
            this.cbSources.Location = new Point(88, 3);
            this.cbSources.Name = "cbSources";
            this.cbSources.Size = new Size(495, 21);
            this.cbSources.TabIndex = 8;
            this.cbSources.TextChanged += new EventHandler(this.cbSources_TextChanged);
            // 
            // cbDestination
            // 
            this.cbDestination.Dock = DockStyle.Fill;
            this.cbDestination.FormattingEnabled = true;
            this.cbDestination.Location = new Point(88, 33);
            this.cbDestination.Name = "cbDestination";
            this.cbDestination.Size = new Size(495, 21);
            this.cbDestination.TabIndex = 9;
            this.cbDestination.TextChanged += new EventHandler(this.cbDestination_TextChanged);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.lbPrefix);
            this.flowLayoutPanel1.Controls.Add(this.tbPrefix);
            this.flowLayoutPanel1.Dock = DockStyle.Fill;
            this.flowLayoutPanel1.Location = new Point(3, 128);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new Size(748, 24);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // lbPrefix
            // 
            this.lbPrefix.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.lbPrefix.AutoSize = true;
            this.lbPrefix.Location = new Point(3, 8);
            this.lbPrefix.Margin = new Padding(3, 8, 3, 0);
            this.lbPrefix.Name = "lbPrefix";
            this.lbPrefix.Size = new Size(139, 18);
            this.lbPrefix.TabIndex = 0;
            this.lbPrefix.Text = "Prefix name of style in xaml :";
            // 
            // tbPrefix
            // 
            this.tbPrefix.Location = new Point(148, 3);
            this.tbPrefix.Name = "tbPrefix";
            this.tbPrefix.Size = new Size(100, 20);
            this.tbPrefix.TabIndex = 1;
            this.tbPrefix.TextChanged += new EventHandler(this.tbPrefix_TextChanged);
            // 
            // rtbSortieTraitements
            // 
            this.rtbSortieTraitements.BackColor = SystemColors.ButtonHighlight;
            this.rtbSortieTraitements.Dock = DockStyle.Fill;
            this.rtbSortieTraitements.Location = new Point(3, 188);
            this.rtbSortieTraitements.Name = "rtbSortieTraitements";
            this.rtbSortieTraitements.ReadOnly = true;
            this.rtbSortieTraitements.Size = new Size(748, 247);
            this.rtbSortieTraitements.TabIndex = 2;
            this.rtbSortieTraitements.Text = "";
            this.rtbSortieTraitements.WordWrap = false;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel3.Controls.Add(this.pbartraitements, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.lbTraitements, 1, 0);
            this.tableLayoutPanel3.Dock = DockStyle.Fill;
            this.tableLayoutPanel3.Location = new Point(3, 441);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 1;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.Size = new Size(748, 24);
            this.tableLayoutPanel3.TabIndex = 3;
            // 
            // pbartraitements
            // 
            this.pbartraitements.Dock = DockStyle.Fill;
            this.pbartraitements.Location = new Point(3, 3);
            this.pbartraitements.Name = "pbartraitements";
            this.pbartraitements.Size = new Size(693, 18);
            this.pbartraitements.TabIndex = 0;
            // 
            // lbTraitements
            // 
            this.lbTraitements.AutoSize = true;
            this.lbTraitements.Location = new Point(702, 6);
            this.lbTraitements.Margin = new Padding(3, 6, 3, 0);
            this.lbTraitements.Name = "lbTraitements";
            this.lbTraitements.Size = new Size(43, 13);
            this.lbTraitements.TabIndex = 1;
            this.lbTraitements.Text = "Waiting";
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 4;
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.83228F));
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.83227F));
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32.33545F));
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel4.Controls.Add(this.btPhase1, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.btPhase2, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.btCancel, 2, 0);
            this.tableLayoutPanel4.Dock = DockStyle.Fill;
            this.tableLayoutPanel4.Location = new Point(3, 155);
            this.tableLayoutPanel4.Margin = new Padding(3, 0, 3, 0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel4.Size = new Size(748, 30);
            this.tableLayoutPanel4.TabIndex = 4;
            // 
            // btPhase1
            // 
            this.btPhase1.Dock = DockStyle.Fill;
            this.btPhase1.Location = new Point(3, 3);
            this.btPhase1.Name = "btPhase1";
            this.btPhase1.Size = new Size(247, 24);
            this.btPhase1.TabIndex = 0;
            this.btPhase1.Text = "Download SVG";
            this.btPhase1.UseVisualStyleBackColor = true;
            this.btPhase1.Click += new EventHandler(this.btPhase1_Click);
            // 
            // btPhase2
            // 
            this.btPhase2.Dock = DockStyle.Fill;
            this.btPhase2.Location = new Point(256, 3);
            this.btPhase2.Name = "btPhase2";
            this.btPhase2.Size = new Size(247, 24);
            this.btPhase2.TabIndex = 1;
            this.btPhase2.Text = "Create XAML resource";
            this.btPhase2.UseVisualStyleBackColor = true;
            this.btPhase2.Click += new EventHandler(this.btPhase2_Click);
            // 
            // btCancel
            // 
            this.btCancel.Dock = DockStyle.Right;
            this.btCancel.Location = new Point(669, 3);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new Size(75, 24);
            this.btCancel.TabIndex = 2;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new EventHandler(this.btCancel_Click);
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.ColumnCount = 3;
            this.tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80F));
            this.tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 300F));
            this.tableLayoutPanel5.Controls.Add(this.lbSvgSite, 0, 0);
            this.tableLayoutPanel5.Controls.Add(this.tableLayoutPanel6, 1, 0);
            this.tableLayoutPanel5.Controls.Add(this.tableLayoutPanel7, 2, 0);
            this.tableLayoutPanel5.Dock = DockStyle.Fill;
            this.tableLayoutPanel5.Location = new Point(3, 3);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 1;
            this.tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel5.Size = new Size(748, 54);
            this.tableLayoutPanel5.TabIndex = 5;
            // 
            // lbSvgSite
            // 
            this.lbSvgSite.AutoSize = true;
            this.lbSvgSite.Cursor = Cursors.Hand;
            this.lbSvgSite.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Underline, GraphicsUnit.Point, 0);
            this.lbSvgSite.ForeColor = Color.Blue;
            this.lbSvgSite.Location = new Point(3, 5);
            this.lbSvgSite.Margin = new Padding(3, 5, 3, 0);
            this.lbSvgSite.Name = "lbSvgSite";
            this.lbSvgSite.Padding = new Padding(0, 5, 0, 0);
            this.lbSvgSite.Size = new Size(73, 18);
            this.lbSvgSite.TabIndex = 0;
            this.lbSvgSite.Text = "SVG WebSite";
            this.lbSvgSite.Click += new EventHandler(this.lbSvgSite_Click);
            // 
            // tableLayoutPanel6
            // 
            this.tableLayoutPanel6.ColumnCount = 1;
            this.tableLayoutPanel6.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel6.Controls.Add(this.cbSites, 0, 0);
            this.tableLayoutPanel6.Controls.Add(this.linkLabel1, 0, 1);
            this.tableLayoutPanel6.Dock = DockStyle.Fill;
            this.tableLayoutPanel6.Location = new Point(83, 3);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            this.tableLayoutPanel6.RowCount = 2;
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel6.Size = new Size(362, 48);
            this.tableLayoutPanel6.TabIndex = 1;
            // 
            // cbSites
            // 
            this.cbSites.Dock = DockStyle.Fill;
            this.cbSites.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbSites.FormattingEnabled = true;
            this.cbSites.Location = new Point(3, 3);
            this.cbSites.Name = "cbSites";
            this.cbSites.Size = new Size(356, 21);
            this.cbSites.TabIndex = 11;
            this.cbSites.SelectedIndexChanged += new EventHandler(this.cbSites_SelectedIndexChanged);
            this.cbSites.TextChanged += new EventHandler(this.cbSites_TextChanged);
            // 
            // tableLayoutPanel7
            // 
            this.tableLayoutPanel7.ColumnCount = 2;
            this.tableLayoutPanel7.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80F));
            this.tableLayoutPanel7.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel7.Controls.Add(this.tbXpathSvg, 1, 0);
            this.tableLayoutPanel7.Controls.Add(this.tbXpathName, 1, 1);
            this.tableLayoutPanel7.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel7.Controls.Add(this.label2, 0, 1);
            this.tableLayoutPanel7.Dock = DockStyle.Fill;
            this.tableLayoutPanel7.Location = new Point(451, 3);
            this.tableLayoutPanel7.Name = "tableLayoutPanel7";
            this.tableLayoutPanel7.RowCount = 2;
            this.tableLayoutPanel7.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel7.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel7.Size = new Size(294, 48);
            this.tableLayoutPanel7.TabIndex = 2;
            // 
            // tbXpathSvg
            // 
            this.tbXpathSvg.BackColor = SystemColors.ControlLightLight;
            this.tbXpathSvg.Dock = DockStyle.Fill;
            this.tbXpathSvg.Location = new Point(83, 3);
            this.tbXpathSvg.Name = "tbXpathSvg";
            this.tbXpathSvg.ReadOnly = true;
            this.tbXpathSvg.Size = new Size(208, 20);
            this.tbXpathSvg.TabIndex = 12;
            // 
            // tbXpathName
            // 
            this.tbXpathName.BackColor = SystemColors.ControlLightLight;
            this.tbXpathName.Dock = DockStyle.Fill;
            this.tbXpathName.Location = new Point(83, 27);
            this.tbXpathName.Name = "tbXpathName";
            this.tbXpathName.ReadOnly = true;
            this.tbXpathName.Size = new Size(208, 20);
            this.tbXpathName.TabIndex = 13;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Padding = new Padding(0, 5, 0, 0);
            this.label1.Size = new Size(67, 18);
            this.label1.TabIndex = 14;
            this.label1.Text = "XPath SVG :";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(3, 24);
            this.label2.Name = "label2";
            this.label2.Padding = new Padding(0, 5, 0, 0);
            this.label2.Size = new Size(73, 18);
            this.label2.TabIndex = 15;
            this.label2.Text = "XPath Name :";
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new Point(3, 24);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Padding = new Padding(0, 4, 0, 0);
            this.linkLabel1.Size = new Size(168, 17);
            this.linkLabel1.TabIndex = 12;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "http://project.example/";
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(754, 468);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "Main";
            this.Text = "Convert SVG for Silverlight";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel6.PerformLayout();
            this.tableLayoutPanel7.ResumeLayout(false);
            this.tableLayoutPanel7.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Load default values
        /// </summary>
        private void LoadProperties()
        {
            // Restores the values saved in Settings; each combo gets the history file's lines plus
            // the saved value if it is missing from them.
            tbPrefix.Text = Settings.Default.Prefix;
            LoadCombo(SourceCombo,cbSources,Settings.Default.Source);
            LoadCombo(DestinationCombo,cbDestination,Settings.Default.Destination);
            LoadSiteCombo(Settings.Default.Site);

            // Called directly with null arguments so _dossier and Settings receive the loaded
            // values even when filling the combos raised no TextChanged event.
            cbSites_TextChanged(null,null);
            cbDestination_TextChanged(null,null);
            cbSources_TextChanged(null,null);
        }


        /// <summary>
        /// Lancement d'un gestionnaire de synchrnisation des listes déroulantes
        /// </summary>
        private void InitWatchFs()
        {
            // Changed events fire for writes, renames and access-time updates of files matching
            // "_*.txt" in the working directory.
            _fsWatch.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite
                                    | NotifyFilters.FileName | NotifyFilters.DirectoryName;
            // Marshals Changed onto the form's UI thread, which is required because the handler
            // rebuilds combo box items.
            _fsWatch.SynchronizingObject = this;
            // Detached first, so clicking a label again does not attach the handler twice.
            _fsWatch.Changed-=_fsWatch_Changed;
            _fsWatch.Changed+=_fsWatch_Changed;
            // Watching begins only here, so the history files are watched only after a label has
            // been clicked.
            _fsWatch.EnableRaisingEvents = true;
            
        }

        /// <summary>
        /// Fin du gestionnaire de synchronisation des listes déroulantes
        /// </summary>
        private void ResetWatchFs()
        {
            // Does nothing when the watcher is already off, so it can be called from both the
            // Changed handler and InitWorking.
            if (_fsWatch.EnableRaisingEvents)
            {
                _fsWatch.SynchronizingObject = null;
                _fsWatch.Changed -= _fsWatch_Changed;
                _fsWatch.EnableRaisingEvents = false;
            }
        }


        /// <summary>
        /// Evenement de changement de d'un fichier *txt
        /// Mise à jour des listes déroulante
        /// </summary>
        /// <param name="sender">Ignoré</param>
        /// <param name="e">Nom du fichier modifié</param>
        private void _fsWatch_Changed(object sender,FileSystemEventArgs e)
        {
            // Watching stops on the first event, so a single save that raises several Changed
            // events reloads the list once; it resumes only when a label is clicked again.
            ResetWatchFs();
            try
            {
                // e.Name is relative to the watched directory ".", so it is the bare file name
                // without the ".\\" prefix of the constants.
                switch (e.Name)
                {
                    case "_source.txt":
                            // The current text is passed back in so the user's selection survives
                            // the reload.
                            LoadCombo(SourceCombo, cbSources, cbSources.Text);
                        break;
                    case "_destination.txt":
                            LoadCombo(DestinationCombo, cbDestination, cbDestination.Text);
                        break;
                    case "_site.txt":
                            LoadSiteCombo(cbSites.Text);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Load the historic of SvgDirectory
        /// </summary>
        private void LoadCombo(string pathTxt, ComboBox box, string selectedText)
        {
            // The list is cleared first, so a missing or unreadable file leaves only selectedText,
            // if any.
            box.Items.Clear();
            if (File.Exists(pathTxt))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(pathTxt))
                    {
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            // Blank or whitespace lines are dropped, so empty lines in the history
                            // file produce no items.
                            if (!string.IsNullOrWhiteSpace(line))
                                box.Items.Add(line);
                        }
                    }

                }
                catch (Exception)
                {
                }
            }

            // The match is an exact, case-sensitive string comparison. Example: lines "C:\a" and
            // "C:\b" with selectedText "C:\c" find no match, so "C:\c" is appended as a third item
            // and selected. It is not written to the file here.
            if (!string.IsNullOrWhiteSpace(selectedText))
            {
                foreach (var s in box.Items)
                {
                    // With duplicate lines every match reassigns SelectedItem; the strings are
                    // equal, so the outcome is the same.
                    if (s.Equals(selectedText))
                    {
                        box.SelectedItem = s;
                    }
                }

                if (box.SelectedItem == null)
                {
                    box.Items.Add(selectedText);
                    box.SelectedItem =  selectedText;
                }
            }
        }

        /// <summary>
        /// Load the historic of SvgSite
        /// </summary>
        private void LoadSiteCombo(string selectedText)
        {
            // Each non-blank line becomes a WebSite object, so the items are not strings as they
            // are in the other two combos.
            cbSites.Items.Clear();
            if (File.Exists(SiteCombo))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(SiteCombo))
                    {
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            if (!string.IsNullOrWhiteSpace(line))
                                cbSites.Items.Add(new WebSite(line));
                        }
                    }

                }
                catch (Exception)
                {
                }
            }

            // Equals is called on a WebSite with a string argument, so whether anything is
            // selected depends on how WebSite defines Equals. Unlike LoadCombo, an unmatched value
            // is not added, and _dossier.Site keeps its previous value.
            if (!string.IsNullOrWhiteSpace(selectedText))
            {
                foreach (var s in cbSites.Items)
                {
                    if (s.Equals(selectedText))
                    {
                        // Changing the selection raises cbSites_SelectedIndexChanged, which copies
                        // the site's XPaths into the text boxes and sets _dossier.Site and
                        // Settings.Default.Site.
                        cbSites.SelectedItem = s;
                    }
                }
            }
        }

        /// <summary>
        /// Save svg directory path in the fixed combolist
        /// </summary>
        protected void ChangeSaveCombo(string pathTxt, ComboBox box, string selectedText)
        {
            // A value already in the list is only selected, and the history file is left
            // untouched.
            if (box.Items.Contains(selectedText))
            {
                box.SelectedItem = selectedText;
            }
            else
            {
                // The new entry goes last, then the whole file is rewritten from the list in
                // order, one ToString per line.
                box.Items.Add(selectedText);
                box.SelectedItem = selectedText;

                try
                {
                    // The false argument overwrites rather than appends, so the file always
                    // matches the combo's items. If the watcher is running, this write raises
                    // Changed and reloads the combo with the current text.
                    using (StreamWriter sw = new StreamWriter(pathTxt, false))
                    {
                        foreach (var s in box.Items)
                        {
                            sw.WriteLine(s);
                        }
                    }
                }
                catch (Exception)
                {
                }

            }
        }

        /// <summary>
        /// Execute programme file or full directory
        /// </summary>
        private void Execute(string path)
        {
            // Only addresses starting with "http:" go straight to the shell, which opens them in
            // the default browser.
            if (path.StartsWith("http:"))
            {
               Process.Start(path);
                return;
            }

            var fi = new FileInfo(path);
            if (fi.Exists)
            {
                Process.Start(string.Format("file://{0}", fi.FullName));
                return;
            }

            // A folder path reaches this check only when no file exists at that path; the shell
            // opens it in a file browser.
            var di = new DirectoryInfo(path);
            if (di.Exists)
            {
                Process.Start(string.Format("file://{0}",di.FullName));
                return;
            }

            // Reached when the path is neither an http address nor an existing file or folder,
            // including an empty combo text.
            MessageBox.Show(string.Format("Impossible d'ouvrir : {0}",path));
        }

      
        /// <summary>
        /// Méthode exécuté dans le thread
        /// </summary>
        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Reset at the start of each run. It is then incremented by BgWorker_ProgressChanged
            // on the UI thread.
            _nbErrors = 0;
            // The argument is the boxed Working.Phase passed to RunWorkerAsync. Any other argument
            // does no work and the run completes at once.
            if (e.Argument is Working.Phase)
            {
                switch ((Working.Phase)e.Argument)
                {
                    case Working.Phase.Download:
                        _dossier.DownloadSvgNodes();
                    break;
                    case Working.Phase.Convert:
                        _dossier.ConvertSvgToXamlResource();
                    break;
                }
            }
        }

        /// <summary>
        /// Renvoies les messages de _dossier
        /// </summary>
        private void DossierReturnMessageWorker(object sender, MessageWorkerArgs e)
        {
            // ReportProgress queues the call to BgWorker_ProgressChanged on the UI thread. A null
            // Percent becomes 0, and the whole message travels as UserState.
            _bgWorker.ReportProgress(e.Percent.GetValueOrDefault(0), e);
        }

        /// <summary>
        /// Méthode porgression mise à jour IHM
        /// </summary>
        private void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // CancellationPending is set only by CancelAsync; this copies such a request onto
            // _dossier's CancelPending flag.
            if (_bgWorker.CancellationPending)
            {
                _dossier.CancelPending = true;
            }

            var message = e.UserState as MessageWorkerArgs;
            if (message != null)
            {
                // Add Message
                switch (message.Type)
                {
                    case TypeMessage.Start:
                        rtbSortieTraitements.SelectionFont = new Font(rtbSortieTraitements.SelectionFont, FontStyle.Bold);
                        rtbSortieTraitements.SelectionColor = Color.Black;
                        lbTraitements.Text = "Working ...";
                        break;
                    case TypeMessage.Information:
                        rtbSortieTraitements.SelectionFont = new Font(rtbSortieTraitements.SelectionFont, FontStyle.Regular);
                        rtbSortieTraitements.SelectionColor = Color.Black;
                        break;
                    case TypeMessage.Error:
                        rtbSortieTraitements.SelectionFont = new Font(rtbSortieTraitements.SelectionFont, FontStyle.Regular);
                        rtbSortieTraitements.SelectionColor = Color.Red;
                        _nbErrors++;
                        lbTraitements.Text = string.Format("Working ... {0} {1}", _nbErrors, (_nbErrors > 1) ? "errors" : "error");
                        break;
                    case TypeMessage.EndError:
                        rtbSortieTraitements.SelectionFont = new Font(rtbSortieTraitements.SelectionFont, FontStyle.Bold);
                        rtbSortieTraitements.SelectionColor = Color.Red;
                        _nbErrors++;
                        lbTraitements.Text = string.Format("End with {0} {1}", _nbErrors, (_nbErrors>1) ? "errors" : "error");
                        break;
                    case TypeMessage.End:
                        rtbSortieTraitements.SelectionFont = new Font(rtbSortieTraitements.SelectionFont, FontStyle.Bold);
                        rtbSortieTraitements.SelectionColor = Color.Black;
                        lbTraitements.Text = "End";
                        // The error count is added only when errors were counted, so a clean run
                        // shows just "End".
                        if (_nbErrors>0)
                            lbTraitements.Text += string.Format(" avec {0} {1}",_nbErrors,(_nbErrors>1) ? "errors" : "error");
                        break;
                    case TypeMessage.Cancel:
                        rtbSortieTraitements.SelectionFont = new Font(rtbSortieTraitements.SelectionFont, FontStyle.Regular);
                        rtbSortieTraitements.SelectionColor = Color.Orange;
                        lbTraitements.Text = "Cancel";
                        if (_nbErrors>0)
                            lbTraitements.Text += string.Format(" with {0} {1}", _nbErrors, (_nbErrors>1) ? "errors" : "error");
                        break;
                    default:
                        rtbSortieTraitements.SelectionFont = new Font(rtbSortieTraitements.SelectionFont, FontStyle.Regular);
                        rtbSortieTraitements.SelectionColor = Color.Black;
                        break;
                }
                // Change Label Color
                if (_nbErrors>0)
                {
                    lbTraitements.ForeColor = Color.Red;
                }
                else
                {
                    lbTraitements.ForeColor = Color.Black;
                }
                // Change ProgressBar
                pbartraitements.Value = message.Percent.GetValueOrDefault(0);
                rtbSortieTraitements.AppendText(message.Message);
                rtbSortieTraitements.AppendText(Environment.NewLine);

                // Scrolls to the end of the log so the newest line stays in view.
                rtbSortieTraitements.ScrollToCaret();
            }
        }

        /// <summary>
        /// Méthode fin du thread
        /// </summary>
        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork returns, whether the phase finished, was
            // cancelled through the flag or threw, so the buttons are always restored.
            btPhase1.Enabled = true;
            btPhase2.Enabled = true;
            btCancel.Enabled = false;
        }

        /// <summary>
        /// Manage process1 event
        /// </summary>
        private void btPhase1_Click(object sender, EventArgs e)
        {
            // The phase buttons must be disabled before the run starts, because calling
            // RunWorkerAsync while the worker is busy throws InvalidOperationException.
            InitWorking();
            _bgWorker.RunWorkerAsync(Working.Phase.Download);

        }

        /// <summary>
        /// Manage process2 event
        /// </summary>
        private void btPhase2_Click(object sender, EventArgs e)
        {
            InitWorking();
            _bgWorker.RunWorkerAsync(Working.Phase.Convert);
        }

        /// <summary>
        /// Init work with source
        /// </summary>
        public void InitWorking()
        {

            // Called directly so _dossier.Site matches the current dropdown selection right before
            // the run.
            cbSites_SelectedIndexChanged(null,null);

            btPhase1.Enabled = false;
            btPhase2.Enabled = false;
            btCancel.Enabled = true;

            // Stops the watcher so edits to the history files do not rebuild the combos while a
            // phase is running.
            ResetWatchFs();
        }

        /// <summary>
        /// Search directory source
        /// </summary>
        private void btSource_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog directorySelection = new FolderBrowserDialog();
            directorySelection.Description = " Choix du répertoire source";
            if (!string.IsNullOrWhiteSpace(cbSources.Text))
            {
                // The dialog starts at the folder currently in the combo.
                directorySelection.SelectedPath = cbSources.Text;

            }
            if (directorySelection.ShowDialog() == DialogResult.OK)
            {
                // A newly chosen folder is added to the history file, and the combo's TextChanged
                // then updates _dossier and Settings.
                ChangeSaveCombo(SourceCombo, cbSources, directorySelection.SelectedPath);
            }
        }

        /// <summary>
        /// Search directory destination
        /// </summary>
        private void btDestination_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileSelection = new OpenFileDialog();
            fileSelection.Filter = "Resources (*.xaml)|*.xaml";
            // Turned off so the user can name a XAML file that does not exist yet as the output.
            fileSelection.CheckFileExists = false;
            if (!string.IsNullOrWhiteSpace(cbDestination.Text))
            {
                // Opens in the folder of the current destination path; only the directory part of
                // the text is used.
                fileSelection.InitialDirectory = Path.GetDirectoryName(cbDestination.Text);
            }
            if (fileSelection.ShowDialog() == DialogResult.OK)
            {
                ChangeSaveCombo(DestinationCombo, cbDestination, fileSelection.FileName);
            }
        }

        /// <summary>
        /// manage update event 
        /// </summary>
        private void cbSources_TextChanged(object sender, EventArgs e)
        {
            // Runs on every text change, including typing, so _dossier always holds the visible
            // text, even an incomplete path.
            _dossier.SvgDirectoryPath = cbSources.Text;
            Settings.Default.Source = cbSources.Text;
        }

        /// <summary>
        /// manage update event 
        /// </summary>
        private void cbDestination_TextChanged(object sender, EventArgs e)
        {
            _dossier.XamlResourceFileOut = cbDestination.Text;
            Settings.Default.Destination = cbDestination.Text;
        }

        /// <summary>
        /// manage update event 
        /// </summary>
        private void cbSites_TextChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// manage update event 
        /// </summary>
        private void tbPrefix_TextChanged(object sender, EventArgs e)
        {
            // The prefix flows to _dossier and Settings on every keystroke, just like the source
            // and destination paths.
            _dossier.PrefixNameInXaml = tbPrefix.Text;     
            Settings.Default.Prefix = tbPrefix.Text;
        }

        /// <summary>
        /// Open list sources
        /// </summary>
        private void lbSvgDirectory_Click(object sender, EventArgs e)
        {
            // The watcher starts before the file is opened, so a save from the external editor
            // reloads this dropdown.
            InitWatchFs();
            Execute(SourceCombo);
        }

        /// <summary>
        /// Open list sitee
        /// </summary>
        private void lbSvgSite_Click(object sender, EventArgs e)
        {
            InitWatchFs();
            Execute(SiteCombo);
        }

        /// <summary>
        /// Open list destinations
        /// </summary>
        private void lbDestination_Click(object sender, EventArgs e)
        {
            InitWatchFs();
            Execute(DestinationCombo);
        }

        /// <summary>
        /// Open current destination
        /// </summary>
        private void btOpenDestination_Click(object sender, EventArgs e)
        {
            Execute(cbDestination.Text);
        }

        /// <summary>
        /// Open current source
        /// </summary>
        private void btOpenSource_Click(object sender, EventArgs e)
        {
            Execute(cbSources.Text);
        }

        /// <summary>
        /// Cancel work
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            // Cancellation sets the flag on _dossier directly rather than calling CancelAsync, so
            // it takes effect only when the running phase checks CancelPending.
            _dossier.CancelPending = true;
        }

        /// <summary>
        /// Changes the site
        /// </summary>
        private void cbSites_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null or non-WebSite selection leaves the text boxes, _dossier.Site and Settings
            // unchanged.
            if (cbSites.SelectedItem != null)
            {
                var webSite = cbSites.SelectedItem as WebSite;
                if (webSite!=null)
                {
                    tbXpathName.Text = webSite.XpathName;
                    tbXpathSvg.Text  = webSite.XpathSvgs;
                    _dossier.Site = webSite;
                    Settings.Default.Site = webSite.Url;
                }
            }
        }

        /// <summary>
        /// Opens the project page through Execute, which passes any "http:" address to the shell's
        /// default browser.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Execute("http://project.example/");
        }
    }
}
