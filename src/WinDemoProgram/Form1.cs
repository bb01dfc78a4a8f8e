/*
 * Converts one or more RTF files to plain text or HTML with the RtfToHtml converter, running the
 * work on a background thread so the window stays responsive. The constructor fixes the startup
 * order: it registers the persisted controls, snapshots their factory values, reads the profile
 * switches, and loads saved values from the registry or an XML file. It then applies the other
 * command-line switches, refreshes the dependent layout and takes a second snapshot for the Reset
 * button. RunConversion starts ConvertFiles, which pairs '|'-separated input and output paths and
 * configures the converter per file. It reports through SetText, which marshals to the UI thread
 * and copies each message into the Form2 log. Form1_Load runs the /run and /close batch behaviour,
 * and closing the form saves the settings unless /nosave was given.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;

namespace WinDemoProgram
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button1;
		
		//For convert in new Thread
		private System.Threading.Thread newThread;

		private System.Windows.Forms.Button button5;
		private System.Windows.Forms.Button button6;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.LinkLabel linkLabel2;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.PictureBox pictureBox4;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pictureBox5;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.PictureBox pictureBox6;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TextBox infile;
		private System.Windows.Forms.TextBox outfile;
		private System.Windows.Forms.ComboBox outformat;
		private System.Windows.Forms.CheckBox expert;
		private System.Windows.Forms.CheckBox imginhtml;
		/// <summary>
		/// Raw command-line arguments; DetermineProfile reads them before the saved settings are
		/// loaded, and ParseCmdLine reads them again afterwards.
		/// </summary>
		private string[] args;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.CheckBox noshellopen;
		private System.Windows.Forms.CheckBox noimages;
		private System.Windows.Forms.CheckBox ptags;

		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.CheckBox noautofilename;
		private System.Windows.Forms.CheckBox bodyinner;
		private System.Windows.Forms.CheckBox specialnumeric;
		/// <summary>
		/// Log window that receives every message passed to SetText; it is created once and only
		/// hidden when the user closes it.
		/// </summary>
		private Form2 Log;
		/// <summary>
		/// Full designer height, captured before ChangedExpert can shrink the form; showing details
		/// restores it, and hiding them uses 234.
		/// </summary>
		int SavedHeight;
		/// <summary>
		/// Replaced by InitializeConv at the start of each ConvertFiles run, then configured by
		/// ApplySettings before every file.
		/// </summary>
		private SautinSoft.RtfToHtml Conv;

		public Form1(string[] v_args)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Must be read before ProcessSettings calls ChangedExpert, which may resize the form
			// to the collapsed height.
			SavedHeight=Height;

			Text=InternalName+" - "+CompName+" Demo";
			label1.Text=InputReadable+" file path:";
			Log=new Form2();
			args=v_args;

			// While this is set, outformat_SelectedIndexChanged does not rewrite the output path
			// as controls are filled from defaults, the profile and the command line.
			IsBootstrapping=true;
			PrepareControlRefs();
			// Manual mode is switched on around the format change so that selecting index 3 (HTML
			// 5.0) cannot rewrite outfile; it is then switched off, so the factory default is
			// automatic file names.
			noautofilename.Checked=true;
			outformat.SelectedIndex=3;
			noautofilename.Checked=false;
			
			// Must run before any profile or command-line value overwrites the controls, because
			// button3 resets to exactly these values.
			StoreFactorySettings();

			DetermineProfile();

			// /restoredefaults, or a profile named restoredefaults, skips loading the saved values
			// entirely.
			if (!RestoreFactory)
			{
				if (ConfigFile)
					RestoreFromFile();
				else
					RestoreFromReg();				
			}

			// Runs after the profile is restored, so explicit switches override stored values.
			ParseCmdLine();
			
			ProcessSettings();

			// Snapshot of the startup state, including command-line overrides, which button4
			// restores.
			StoreResultingSettings();

			IsBootstrapping=false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.infile = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.outfile = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button5 = new System.Windows.Forms.Button();
			this.button6 = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.linkLabel2 = new System.Windows.Forms.LinkLabel();
			this.outformat = new System.Windows.Forms.ComboBox();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.pictureBox4 = new System.Windows.Forms.PictureBox();
			this.pictureBox5 = new System.Windows.Forms.PictureBox();
			this.button2 = new System.Windows.Forms.Button();
			this.pictureBox6 = new System.Windows.Forms.PictureBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.specialnumeric = new System.Windows.Forms.CheckBox();
			this.bodyinner = new System.Windows.Forms.CheckBox();
			this.ptags = new System.Windows.Forms.CheckBox();
			this.noshellopen = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.noimages = new System.Windows.Forms.CheckBox();
			this.imginhtml = new System.Windows.Forms.CheckBox();
			this.expert = new System.Windows.Forms.CheckBox();
			this.button3 = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.noautofilename = new System.Windows.Forms.CheckBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			this.SuspendLayout();
			// 
			// infile
			// 
			this.infile.Location = new System.Drawing.Point(80, 24);
			this.infile.Name = "infile";
			this.infile.Size = new System.Drawing.Size(360, 20);
			this.infile.TabIndex = 1;
			this.infile.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(80, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 16);
			this.label1.TabIndex = 10;
			this.label1.Text = "RTF file path:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(80, 80);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 16);
			this.label2.TabIndex = 8;
			this.label2.Text = "HTML file path:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// outfile
			// 
			this.outfile.Location = new System.Drawing.Point(80, 104);
			this.outfile.Name = "outfile";
			this.outfile.Size = new System.Drawing.Size(360, 20);
			this.outfile.TabIndex = 3;
			this.outfile.Text = "";
			// 
			// button1
			// 
			this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.button1.Location = new System.Drawing.Point(376, 136);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(96, 23);
			this.button1.TabIndex = 4;
			this.button1.Text = "Convert";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button5
			// 
			this.button5.Location = new System.Drawing.Point(448, 24);
			this.button5.Name = "button5";
			this.button5.Size = new System.Drawing.Size(24, 23);
			this.button5.TabIndex = 0;
			this.button5.Text = "..";
			this.button5.Click += new System.EventHandler(this.button5_Click);
			// 
			// button6
			// 
			this.button6.Location = new System.Drawing.Point(448, 104);
			this.button6.Name = "button6";
			this.button6.Size = new System.Drawing.Size(24, 23);
			this.button6.TabIndex = 2;
			this.button6.Text = "..";
			this.button6.Click += new System.EventHandler(this.button6_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(8, 80);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(64, 64);
			this.pictureBox1.TabIndex = 18;
			this.pictureBox1.TabStop = false;
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(8, 8);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(64, 64);
			this.pictureBox2.TabIndex = 19;
			this.pictureBox2.TabStop = false;
			// 
			// linkLabel2
			// 
			this.linkLabel2.Location = new System.Drawing.Point(224, 168);
			this.linkLabel2.Name = "linkLabel2";
			this.linkLabel2.Size = new System.Drawing.Size(248, 16);
			this.linkLabel2.TabIndex = 20;
			this.linkLabel2.TabStop = true;
			this.linkLabel2.Text = "Check HTML by W3C Markup Validation Service";
			this.linkLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
			// 
			// outformat
			// 
			this.outformat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.outformat.ForeColor = System.Drawing.SystemColors.WindowText;
			this.outformat.Items.AddRange(new object[] {
															"to Text",
															"to HTML 3.2",
															"to HTML 4.01",
															"to HTML 5.0",
															"to XHTML 1.0"});
			this.outformat.Location = new System.Drawing.Point(264, 136);
			this.outformat.Name = "outformat";
			this.outformat.Size = new System.Drawing.Size(104, 21);
			this.outformat.TabIndex = 21;
			this.outformat.SelectedIndexChanged += new System.EventHandler(this.outformat_SelectedIndexChanged);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(64, 64);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pictureBox3
			// 
			this.pictureBox3.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
			this.pictureBox3.Location = new System.Drawing.Point(480, 104);
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.Size = new System.Drawing.Size(88, 32);
			this.pictureBox3.TabIndex = 22;
			this.pictureBox3.TabStop = false;
			this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
			// 
			// pictureBox4
			// 
			this.pictureBox4.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pictureBox4.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox4.Image")));
			this.pictureBox4.Location = new System.Drawing.Point(480, 152);
			this.pictureBox4.Name = "pictureBox4";
			this.pictureBox4.Size = new System.Drawing.Size(88, 32);
			this.pictureBox4.TabIndex = 23;
			this.pictureBox4.TabStop = false;
			this.pictureBox4.Click += new System.EventHandler(this.pictureBox3_Click);
			// 
			// pictureBox5
			// 
			this.pictureBox5.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pictureBox5.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox5.Image")));
			this.pictureBox5.Location = new System.Drawing.Point(568, 104);
			this.pictureBox5.Name = "pictureBox5";
			this.pictureBox5.Size = new System.Drawing.Size(64, 80);
			this.pictureBox5.TabIndex = 24;
			this.pictureBox5.TabStop = false;
			this.pictureBox5.Click += new System.EventHandler(this.pictureBox3_Click);
			// 
			// button2
			// 
			this.button2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.button2.Location = new System.Drawing.Point(80, 136);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(96, 24);
			this.button2.TabIndex = 26;
			this.button2.Text = "Ў Show details";
			this.button2.Click += new System.EventHandler(this.button2_Click_2);
			// 
			// pictureBox6
			// 
			this.pictureBox6.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox6.Image")));
			this.pictureBox6.Location = new System.Drawing.Point(496, 16);
			this.pictureBox6.Name = "pictureBox6";
			this.pictureBox6.Size = new System.Drawing.Size(112, 40);
			this.pictureBox6.TabIndex = 28;
			this.pictureBox6.TabStop = false;
			this.pictureBox6.Click += new System.EventHandler(this.pictureBox6_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.specialnumeric);
			this.groupBox1.Controls.Add(this.bodyinner);
			this.groupBox1.Controls.Add(this.ptags);
			this.groupBox1.Controls.Add(this.noshellopen);
			this.groupBox1.Location = new System.Drawing.Point(8, 200);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(304, 120);
			this.groupBox1.TabIndex = 29;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "General && layout";
			// 
			// specialnumeric
			// 
			this.specialnumeric.Location = new System.Drawing.Point(8, 88);
			this.specialnumeric.Name = "specialnumeric";
			this.specialnumeric.Size = new System.Drawing.Size(290, 24);
			this.specialnumeric.TabIndex = 4;
			this.specialnumeric.Text = "Use numeric references &&#xxx (/SpecialNumeric)";
			// 
			// bodyinner
			// 
			this.bodyinner.Location = new System.Drawing.Point(8, 64);
			this.bodyinner.Name = "bodyinner";
			this.bodyinner.Size = new System.Drawing.Size(280, 24);
			this.bodyinner.TabIndex = 3;
			this.bodyinner.Text = "Produce only contents between <BODY> tags";
			// 
			// ptags
			// 
			this.ptags.Location = new System.Drawing.Point(8, 40);
			this.ptags.Name = "ptags";
			this.ptags.Size = new System.Drawing.Size(264, 24);
			this.ptags.TabIndex = 2;
			this.ptags.Text = "Make paragraphs by <p> tags (/PTags)";
			// 
			// noshellopen
			// 
			this.noshellopen.Location = new System.Drawing.Point(8, 16);
			this.noshellopen.Name = "noshellopen";
			this.noshellopen.Size = new System.Drawing.Size(292, 24);
			this.noshellopen.TabIndex = 1;
			this.noshellopen.Text = "Don\'t open HTML after conversion (/NoShellOpen)";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.noimages);
			this.groupBox2.Controls.Add(this.imginhtml);
			this.groupBox2.Location = new System.Drawing.Point(320, 200);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(304, 80);
			this.groupBox2.TabIndex = 30;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Image";
			// 
			// noimages
			// 
			this.noimages.Location = new System.Drawing.Point(8, 16);
			this.noimages.Name = "noimages";
			this.noimages.Size = new System.Drawing.Size(272, 24);
			this.noimages.TabIndex = 1;
			this.noimages.Text = "Don\'t convert images (/NoImages)";
			// 
			// imginhtml
			// 
			this.imginhtml.Location = new System.Drawing.Point(8, 40);
			this.imginhtml.Name = "imginhtml";
			this.imginhtml.Size = new System.Drawing.Size(272, 24);
			this.imginhtml.TabIndex = 0;
			this.imginhtml.Text = "Include images in output HTML file (/ImgInHTML)";
			// 
			// expert
			// 
			this.expert.Location = new System.Drawing.Point(504, 72);
			this.expert.Name = "expert";
			this.expert.Size = new System.Drawing.Size(120, 24);
			this.expert.TabIndex = 31;
			this.expert.Text = "invisible :)";
			this.expert.Visible = false;
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(320, 296);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(144, 24);
			this.button3.TabIndex = 33;
			this.button3.Text = "Reset to default settings";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// button4
			// 
			this.button4.Location = new System.Drawing.Point(480, 296);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(144, 24);
			this.button4.TabIndex = 34;
			this.button4.Text = "Reset";
			this.button4.Click += new System.EventHandler(this.button4_Click_1);
			// 
			// statusBar1
			// 
			this.statusBar1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.statusBar1.Location = new System.Drawing.Point(0, 327);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						   this.statusBarPanel1});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(634, 24);
			this.statusBar1.SizingGrip = false;
			this.statusBar1.TabIndex = 35;
			this.statusBar1.PanelClick += new System.Windows.Forms.StatusBarPanelClickEventHandler(this.statusBar1_PanelClick);
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.Width = 640;
			// 
			// noautofilename
			// 
			this.noautofilename.Location = new System.Drawing.Point(80, 48);
			this.noautofilename.Name = "noautofilename";
			this.noautofilename.Size = new System.Drawing.Size(280, 24);
			this.noautofilename.TabIndex = 36;
			this.noautofilename.Text = "Enter output filename manually (/NoAutoFilename)";
			// 
			// Form1
			// 
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(634, 351);
			this.Controls.Add(this.noautofilename);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.button4);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.expert);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.pictureBox6);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.pictureBox5);
			this.Controls.Add(this.pictureBox4);
			this.Controls.Add(this.pictureBox3);
			this.Controls.Add(this.outformat);
			this.Controls.Add(this.linkLabel2);
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.button5);
			this.Controls.Add(this.infile);
			this.Controls.Add(this.outfile);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.button6);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(640, 376);
			this.MinimumSize = new System.Drawing.Size(640, 376);
			this.Name = "Form1";
			this.Text = "RTF-to-HTML DLL .Net - SautinSoft Demo";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Form1_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Form1_DragEnter);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion


		[STAThread]
		static void Main(string[] args) 
		{
			System.Windows.Forms.Application.Run(new Form1(args));
		}
		#region Profile Support

		/// <summary>
		/// Controls whose values are persisted, restored and reset; the same objects are the keys
		/// of both tables below.
		/// </summary>
		ArrayList SaveControls=new ArrayList();
		Hashtable SaveFactory=new Hashtable();
		Hashtable SaveRestorable=new Hashtable();

		/// <summary>
		/// "default" means the product's registry key itself; any other name selects a subkey, or
		/// in config-file mode the XML file path.
		/// </summary>
		string ProfileName="default";
		bool RestoreFactory=false;
		bool NoSave=false;
		bool ArgRun=false;
		bool ArgClose=false;
		bool ConfigFile=false;

		/// <summary>
		/// The pattern is unanchored, so a leading '/' is skipped by the match: "/profile:Work"
		/// gives group 1 "profile" and group 2 "Work", and "/ptags" gives an empty group 2.
		/// </summary>
		Regex  ArgRE=new Regex( @"(\w+)(?::(.*))?");
		#endregion

		#region Settings

		string CompName="SautinSoft";
		string InternalName="RTF-to-HTML DLL .Net";

		bool IsBootstrapping=false; // when true avoid re-entrant things
		bool IsClosing=false; // when true, avoid gui setText, use log only

		string InputReadable="RTF";
		/// <summary>
		/// Kept upper case because the drag-and-drop handlers compare against
		/// Path.GetExtension(...).ToUpper().
		/// </summary>
		string[] InputExts= { ".RTF" };

		// used to get fresh registration
		string OrderUrl="http://www.vendor.example/products/html-to-rtf/order.php";
		#endregion

		#region Support for GUI safe settext across thread
		private delegate void SetProgressVal(int val);
		private delegate void SetTextCallback(string text);
		
		/// <summary>
		/// Called from both the UI thread and the conversion thread; every message also goes to the
		/// log window.
		/// </summary>
		private void SetText(string text)
		{ 
			// unfortunately the async nature of the thread
			// and closing the form might create an exception

			if (statusBar1.InvokeRequired) 
			{ 
				// Windows Forms are not Thread Safe, we need to invoke this :(
				// Delegating Thread Safe Calls to Windows Form Controls
				statusBar1.Invoke(new SetTextCallback(SetText), new object[] {text}); 
				// The marshalled call has already updated the panel and the log, so returning here
				// keeps the message from being logged twice.
				return;
			} 
			else 
			{
				// During shutdown only the log receives the message; the status panel is left
				// untouched.
				if (!IsClosing)
					statusBarPanel1.Text = text;
			}
			Log.AddEntry(text);
		}
	
		private delegate void ReenableControlsCallback();

		/// <summary>
		/// Invoke blocks the conversion thread until the button has been re-enabled on the UI
		/// thread.
		/// </summary>
		private void ReenableControls()
		{
			if (statusBar1.InvokeRequired) 
			{ 
				// Windows Forms are not Thread Safe, we need to invoke this :(
				// Delegating Thread Safe Calls to Windows Form Controls
				button1.Invoke(new ReenableControlsCallback(ReenableControls)); 
			} 
			else 
			{
				button1.Enabled = true; 
			}
		}
		#endregion

		/// <summary>
		/// Convert the data
		/// </summary>
		private void RunConversion()
		{
			// Only empty fields are rejected here; each '|'-separated path is checked per file
			// inside ConvertFiles.
			if(infile.Text == "")
			{
				SetText("Please specify input "+InputReadable+" file path!");
				return;
			}
			if(outfile.Text == "")
			{
 				SetText("Please specify output "+GetOutputExtension(true)+" file path!");
				return;
			}
			SetText("Starting conversion");
			// ConvertFiles reads infile, outfile and the option controls directly from this worker
			// thread.
			newThread = new System.Threading.Thread(new System.Threading.ThreadStart(ConvertFiles));
			// Disabled so a second run cannot start while one is active; ConvertFiles calls
			// ReenableControls on each of its return paths.
			button1.Enabled=false;
			newThread.Start();
			// Lets the window repaint the status text and the disabled button before the
			// constructor or event handler returns.
			System.Windows.Forms.Application.DoEvents();			
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			RunConversion();
		}

		/// <summary>
		/// Probes writability by creating the file and then deleting it. A writable file already at
		/// that path is truncated and removed, so conversion always writes a new file; one that
		/// cannot be written is left as it is.
		/// </summary>
		bool TestWritable(string OutputFilename)
		{
			bool writable=true;
			try
			{
				using(FileStream fs=File.Create(OutputFilename))
				{
					fs.Close();
				}
				if (File.Exists(OutputFilename)) 
				{
					File.Delete(OutputFilename);
				}
			}
			catch
			{
				writable=false;
			}
			return writable;
		}

		/// <summary>
		/// Pairs the i-th input with the i-th output entry; inputs beyond the output list go to the
		/// directory of the last output entry. Example: inputs "a.rtf|b.rtf" with output
		/// "C:\out\a.html" send b.rtf to "C:\out\b.html".
		/// </summary>
		void ConvertFiles()
		{
			string[] inputfiles=infile.Text.Split('|');
			string[] outputfiles=outfile.Text.Split('|');
			string OurExtension=GetOutputExtension(false);

			int thisInputFormat=-1;

			// A new converter per run, so no state carries over from a previous batch.
			InitializeConv();

			string defaultFilePath=null;

			for(int f=0; f<inputfiles.Length; f++)
			{	
				// A missing input is reported and skipped; the rest of the batch still runs.
				if (! File.Exists (inputfiles[f]))
				{
					SetText("File "+Path.GetFileName(inputfiles[f])+" doesn't exist!");
					continue;
				}
				thisInputFormat=AnalyzeInputFile(inputfiles[f]);
				if (thisInputFormat==-1)
				{
					SetText("File "+Path.GetFileName(inputfiles[f])+" has unknown format!");
					continue;
				}

				string OutputFilename;
			
				if (f<outputfiles.Length)
				{
					OutputFilename=outputfiles[f];
					// An output entry that is an existing directory receives the input's file name
					// with the new extension, for example "D:\out" plus "x.rtf" gives
					// "D:\out\x.html".
					if (IsOutputDir(OutputFilename))
					{
						OutputFilename=Path.ChangeExtension(Path.Combine(OutputFilename,Path.GetFileName(inputfiles[f])),"."+OurExtension);
					}
				}
				else
				{
					// try to use the last one
					if (defaultFilePath==null)
					{
						// Computed once, on the first input that has no output entry of its own,
						// and reused for the remaining inputs.
						defaultFilePath=outputfiles[outputfiles.Length-1];
						if (!IsOutputDir(defaultFilePath))
						{
							// If the last entry is a file path rather than a directory, its
							// containing directory is used.
							defaultFilePath=Path.GetDirectoryName(defaultFilePath);
						}
					}
					
					OutputFilename=Path.ChangeExtension(Path.Combine(defaultFilePath,Path.GetFileName(inputfiles[f])),"."+OurExtension);
				}

				// An unwritable target stops the whole batch, not just this file, and re-enables
				// the Convert button.
				if (!TestWritable(OutputFilename))
				{
					SetText("Unable to write file: \""+OutputFilename+"\"!");
					ReenableControls();
					return;
				}

				string OutputDir=Path.GetDirectoryName(OutputFilename);
				// GetDirectoryName returns an empty string for a bare name such as "out.html", so
				// the current directory is used.
				if (OutputDir.Length==0)
				{
					OutputDir=".";
				}
				// A negative result stops the batch in the same way as an unwritable target.
				if (ApplySettings(OurExtension,OutputFilename,OutputDir)<0)
				{
 					ReenableControls();
					return;
				}

				SetText("Processing "+Path.GetFileName(inputfiles[f]));
			
				int conv_result=-1;
				try
				{
					// A result of 0 counts as success; any other value, or an exception from the
					// converter or the shell launch below, is reported as a failure and the loop
					// moves on to the next file.
					conv_result=ProcessInputFile(thisInputFormat,inputfiles[f],OutputFilename);
					if (conv_result==0)
					{
						SetText ("Done!");
						// Opens the result with the file's associated program unless /NoShellOpen
						// is checked.
						if (!noshellopen.Checked)
							Process.Start(OutputFilename);
					}
					else
					{
						SetText ("Conversion failed.");
					}
				}
				catch
				{
					SetText ("Conversion failed.");
				}
			}
			ReenableControls();

			// With /close or /batch the program exits once every file has been handled. The form
			// is closed on its own thread.
			if (ArgClose)
			{
				Invoke(new MethodInvoker(delegate
				{
					Close();
					System.Windows.Forms.Application.Exit();
				}));
			}
		}

		/// <summary>
		/// Only an existing directory counts; a path that does not exist yet is treated as a file
		/// name.
		/// </summary>
		bool IsOutputDir(string dir)
		{
			if (dir.EndsWith("\\"))
				dir.Remove(dir.Length-1,1);
			if (Directory.Exists(dir))
				return true;
			return false;
		}

		/// This will make sure the extension is in
		/// the list. Needed for batch conversion.
		void EnsureOutExtension()
		{
			// In manual mode the output field is never rewritten.
			if (noautofilename.Checked)
			{
				return;
			}
			// Rebuilds the '|'-joined list entry by entry: directories are kept, and file names
			// get the current extension, so "a.rtf|D:\out" becomes "a.html|D:\out" when D:\out
			// exists.
			string[] flist=outfile.Text.Split('|');
			outfile.Text="";
			for (int i=0; i<flist.Length;i++)
			{
				if (i!=0)
				{
					outfile.Text+="|";
				}

				if (IsOutputDir(flist[i]))
				{
					outfile.Text+=flist[i];
				}
				else
				{
					// If ChangeExtension throws on the entry, the extension is appended to it
					// instead.
					try
					{
						outfile.Text+=Path.ChangeExtension(flist[i],"."+GetOutputExtension(false));
					}
					catch
					{
						string ext=GetOutputExtension(false);
						outfile.Text+=flist[i]+"."+ext;
					}
				}
			}
		}

		/// <summary>
		/// Derives output paths from the input paths, for example "C:\a.rtf|C:\b.rtf" becomes
		/// "C:\a.html|C:\b.html"; manual mode leaves outfile alone.
		/// </summary>
		void MakeOutFilename()
		{
			if (noautofilename.Checked)
			{
				return;
			}
			outfile.Text=infile.Text;
			EnsureOutExtension();
		}

		private void button5_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openFileDialog1=new OpenFileDialog();

			// infile may hold several '|'-joined paths, which GetDirectoryName can reject; the
			// dialog then opens at its default location.
			try
			{
				if (infile.Text!="")
					openFileDialog1.InitialDirectory=Path.GetDirectoryName(infile.Text);
				else
					openFileDialog1.InitialDirectory=
						Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
			}
			catch
			{
			}
			// With the single extension this gives "RTF files|*.RTF".
			openFileDialog1.Filter = InputReadable+" files|*"+string.Join(";*",InputExts);
			openFileDialog1.FilterIndex = 2 ;
			openFileDialog1.RestoreDirectory = true ;
			openFileDialog1.Multiselect = true ;

			if(openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				// Multiple selections are stored as one '|'-joined string, the format ConvertFiles
				// splits.
				infile.Text = string.Join("|",openFileDialog1.FileNames);
				MakeOutFilename();
			}		
		}

		private void button6_Click(object sender, System.EventArgs e)
		{
			SetText("");

			SaveFileDialog saveFileDialog1=new SaveFileDialog();
			saveFileDialog1.CreatePrompt=true;
			saveFileDialog1.OverwritePrompt = true;
			if(infile.Text == "")
			{
				saveFileDialog1.FileName = "myText";
				saveFileDialog1.InitialDirectory=
					Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
			}
			else
			{
				// Splits the input path at its last separator and last dot, so "C:\docs\a.rtf"
				// suggests folder "C:\docs\" and name "a".
				int ind=infile.Text.LastIndexOfAny(new char[]{'\\','/'});
				int dot=infile.Text.LastIndexOf(".");

				string folder=infile.Text.Substring(0,ind+1);
				string name=infile.Text.Substring(ind+1,dot-ind-1);

				saveFileDialog1.FileName = name;
				saveFileDialog1.InitialDirectory = folder;
			}
			saveFileDialog1.DefaultExt="*";

			string ext=GetOutputExtension(false);
			// For HTML output the filter reads "HTML document |*.html".
			saveFileDialog1.Filter= ext.ToUpper()+" document |*."+ext;
			
			if(saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				outfile.Text = saveFileDialog1.FileName;
			}		
		}

		#region Settings Support
		private void button4_Click_1(object sender, System.EventArgs e)
		{
			// Restores the values taken at the end of the constructor, then refreshes the layout
			// and extension to match.
			ResetSettings(SaveRestorable);
			ProcessSettings();

		}

		private void button2_Click_2(object sender, System.EventArgs e)
		{
			// expert is a hidden checkbox that stores the details state, which lets it be
			// persisted like the other options.
			expert.Checked=!expert.Checked;
			ChangedExpert();
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
			// Restores the values captured before any profile or command line was applied.
			ResetSettings(SaveFactory);
			ProcessSettings();
		}

		private void ResetSettings(Hashtable s)
		{
			// iterate through Factory settings, find the control, set it
			IDictionaryEnumerator en=s.GetEnumerator();
			while(en.MoveNext())
			{
				ResetControlValue(en.Key,en.Value);
			}
		}

		/// <summary>
		/// The casts assume values in the form GetControlValue stores them: an int for CheckBox,
		/// ComboBox and Label, and a string for TextBox.
		/// </summary>
		private void ResetControlValue(object o,object v)
		{
			CheckBox c=o as CheckBox; 
			if (c!=null)
			{
				c.Checked=(int)v==1;}

			TextBox t=o as TextBox;
			if (t!=null)
			{
				t.Text=(string)v;
			}

			ComboBox cb=o as ComboBox; 
			if (cb!=null)
			{
				cb.SelectedIndex=(int)v;
			}

			Label l=o as Label;
			if (l!=null)
			{
				l.ForeColor=Color.FromArgb((int)v);
			}

			NumericUpDown ud=o as NumericUpDown;
			if (ud!=null)
			{
				ud.Value=(int)v;
			}
		}
		
		private void SetComboboxValue(ComboBox o,int v)
		{
			// An out-of-range index, such as a stored 7 with five items, leaves the current
			// selection unchanged.
			if (v>o.Items.Count-1 || v<0)
				return;
			o.SelectedIndex=v;
		}

		private void SetProfileControlValue(object o,RegistryKey k)
		{
			// Registry values are named after the control's Name; a missing value leaves the
			// control unchanged.
			object v=k.GetValue((o as Control).Name);
			if (v==null)
				return;

			CheckBox c=o as CheckBox; 
			if (c!=null)
			{
				// A checkbox is stored as 1 or 0 (see SaveProfileControlValue), so only 1 restores
				// a checked state.
				c.Checked=(int)v==1;
			}

			TextBox t=o as TextBox;
			if (t!=null)
			{
				t.Text=(string)v;
			}

			ComboBox cb=o as ComboBox; 
			if (cb!=null)
			{
				SetComboboxValue(cb,(int)v);
			}

			Label l=o as Label;
			if (l!=null)
			{
				try
				{
					l.ForeColor=Color.FromArgb((int)v);
				}
				catch
				{
				}
			}

			NumericUpDown ud=o as NumericUpDown;
			if (ud!=null)
			{
				try
				{
					ud.Value=(int)v;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Accepts "#RRGGBB" or "#AARRGGBB", a single integer, or a list of three or four
		/// comma-separated numbers.
		/// </summary>
		private Color ParseColorValue(string v)
		{
			if (v.Substring(0,1)=="#")
			{
				// Left-padding with 'F' makes a missing alpha opaque: "#FF0000" becomes
				// "FFFF0000", which parses to opaque red.
				v=v.Remove(0,1).PadLeft(8,'F');
				try
				{
					return Color.FromArgb(Convert.ToInt32(v,16));
				}
				catch
				{
					return Color.FromArgb(0);
				}
			}

			string[] sa=v.Split(',');
			if (sa.Length<2)
			{
				try
				{
					return Color.FromArgb(Convert.ToInt32(v));
				}
				catch
				{
					return Color.FromArgb(0);
				}
			}
            
			int[] argb=new int[4];
			// if only three values, alpha is defaulted to fully opaque - 255
			int move=0;
			// Three components are read as R,G,B after a fixed alpha of 255, so "255,0,0" fills
			// argb as {255,255,0,0}.
			if (sa.Length<4)
			{
				argb[0]=255;
				move=1;
			}

			for (int i=move;i<sa.Length+move;i++)
			{
				try
				{
					// A component that fails to parse stays 0.
					argb[i]= Convert.ToInt32(sa[i-move]);
				}
				catch
				{
				}
			}
			// FromArgb throws for a component outside 0-255; the caller catches it and leaves the
			// colour unchanged.
			return Color.FromArgb(argb[0],argb[1],argb[2],argb[3]);
		}

		/// <summary>
		/// Process command-line arguments
		/// </summary>
		/// <param name="o"></param>
		/// <param name="v"></param>
		private void SetCmdLineControlValue(object o,string v)
		{
			CheckBox c=o as CheckBox; 
			if (c!=null)
			{
				// Any value other than "0", including the empty value of a bare switch like
				// "/ptags", checks the box.
				c.Checked=v!="0";
			}

			TextBox t=o as TextBox;
			if (t!=null)
			{
				t.Text=v;
			}

			ComboBox cb=o as ComboBox; 
			if (cb!=null)
			{
				try
				{
					// Non-numeric text is ignored, and a numeric index is range-checked by
					// SetComboboxValue.
					SetComboboxValue(cb,Convert.ToInt32(v));
				}
				catch
				{
				}
			}

			Label l=o as Label;
			if (l!=null)
			{
				try
				{
					l.ForeColor=ParseColorValue(v);
				}
				catch
				{
				}
			}

			NumericUpDown ud=o as NumericUpDown;
			if (ud!=null)
			{
				try
				{
					ud.Value=Convert.ToInt32(v);
				}
				catch
				{
				}
			}
		}

		private void SaveProfileControlValue(object o,RegistryKey k)
		{
			string name=(o as Control).Name;
			CheckBox c=o as CheckBox;
			if (c!=null)
			{
				// Checkbox state is written as 1 or 0, the encoding SetProfileControlValue tests
				// for.
				k.SetValue(name,c.Checked?1:0);
			}

			TextBox t=o as TextBox;
			if (t!=null)
			{
				k.SetValue(name,t.Text);
			}

			ComboBox cb=o as ComboBox;
			if (cb!=null)
			{
				k.SetValue(name,cb.SelectedIndex);
			}

			Label l=o as Label;
			if (l!=null)
			{
				k.SetValue(name,l.ForeColor.ToArgb());
			}

			NumericUpDown ud=o as NumericUpDown;
			if (ud!=null)
			{
				k.SetValue(name,ud.Value);
			}

		}

		/// <summary>
		/// Produces the same encoding as the registry writer; the result is used for both snapshots
		/// and the XML element text.
		/// </summary>
		private object GetControlValue(object o)
		{
			CheckBox c=o as CheckBox;
			if (c!=null)
			{
				return c.Checked?1:0;
			}

			TextBox t=o as TextBox;
			if (t!=null)
			{
				return t.Text;
			}

			ComboBox cb=o as ComboBox;
			if (cb!=null)
			{
				return cb.SelectedIndex;
			}

			Label l=o as Label;
			if (l!=null)
			{
				return l.ForeColor.ToArgb();
			}

			NumericUpDown ud=o as NumericUpDown;
			if (ud!=null)
			{
				return ud.Value;
			}
			// Placeholder for control types that have no handled value.
			return "dummy";

		}

		private void StoreFactorySettings()
		{
			foreach(object o in SaveControls)
			{
				ComboBox cb=o as ComboBox;
				// A combo with no selection is forced to index 0, so the factory snapshot holds a
				// usable index.
				if (cb!=null && cb.SelectedIndex==-1)
				{
					cb.SelectedIndex=0;
				}
				// Hashtable.Add throws on a duplicate key, so this must run only once, over a list
				// without repeats.
				SaveFactory.Add(o,GetControlValue(o));
			}
		}

	
		private void StoreResultingSettings()
		{
			foreach(object o in SaveControls)
			{
				// Also uses Add, so it too can run only once per form.
				SaveRestorable.Add(o,GetControlValue(o));
			}
		}

		/// <summary>
		/// HKCU\Software\&lt;CompName&gt;\&lt;InternalName&gt;; a non-default profile lives in
		/// subkey "Profile_&lt;name&gt;". CreateSubKey creates missing keys and throws where
		/// writing is not permitted. The caller closes the returned key.
		/// </summary>
		private RegistryKey OpenRegKey()
		{
			RegistryKey HSW=Registry.CurrentUser.CreateSubKey("Software");
			RegistryKey HC=HSW.CreateSubKey(CompName);
			// Each parent key is closed as soon as its child is open; only the returned key
			// remains open.
			HSW.Close();
			RegistryKey HP=HC.CreateSubKey(InternalName);
			HC.Close();

			if (ProfileName!="default")
			{
				RegistryKey HD=HP;
				HP=HP.CreateSubKey("Profile_"+ProfileName);
				HD.Close();
			}

			return HP;
		}

		private void SaveToReg()
		{
			try
			{
				// Fails here if the registry cannot be written; nothing is saved in that case.
				RegistryKey HP=OpenRegKey();
				foreach (object o in SaveControls)
				{
					SaveProfileControlValue(o,HP);
				}
				HP.Close();
			}
			catch
			{
				// silently ignore exceptions, write-only
			}
		}

		private void SaveToFile()
		{
			XmlDocument doc=new XmlDocument();
			// With no resolver, loading does not fetch any external resources the file refers to.
			doc.XmlResolver=null;
			try
			{
				// Any load failure, such as a missing file or malformed XML, starts a new document
				// with a <config> root instead.
				doc.Load(ProfileName);
			}
			catch
			{
				XmlDeclaration xmldecl;
				xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
				doc.AppendChild(xmldecl);
				
				XmlElement root = doc.CreateElement("config");
				doc.AppendChild(root);
			}

			// A file whose root is not <config> is left unchanged and nothing is saved.
			if (doc.DocumentElement.Name!="config")
			{
				return;
			}
			XmlElement company=null;
			XmlElement product=null;
			XmlElement child=null;
			
			foreach (XmlNode n in doc.DocumentElement.ChildNodes)
			{
				if (n.Name=="company" && n.Attributes.GetNamedItem("name").Value==CompName)
				{
					company=n as XmlElement;
				}
			}
			if (company==null)
			{
				company=doc.CreateElement("company");
				company.SetAttribute("name",CompName);
				doc.DocumentElement.AppendChild(company);
			}
			
			foreach (XmlNode n in company.ChildNodes)
			{
				if (n.Name=="product" && n.Attributes.GetNamedItem("name").Value==InternalName)
				{
					product=n as XmlElement;
				}
			}
			if (product==null)
			{
				product=doc.CreateElement("product");
				product.SetAttribute("name",InternalName);
				company.AppendChild(product);
			}
			
			
			foreach (object o in SaveControls)
			{
				Control c=o as Control;
				child=null;
				foreach (XmlNode cn in product.ChildNodes)
				{
					if (cn.Name==c.Name)
					{
						child=cn as XmlElement;
					}
				}
				if (child==null)
				{
					child=doc.CreateElement(c.Name);
					product.AppendChild(child);
				}
				// Values are written as text, for example "1" or "0" for checkboxes and the index
				// for the format combo; RestoreFromFile reads them back through
				// SetCmdLineControlValue.
				child.InnerText=GetControlValue(o).ToString();
			}

			// A null encoding makes the writer emit UTF-8; a relative ProfileName is resolved
			// against the current directory.
			XmlTextWriter writer=new XmlTextWriter(ProfileName,null);
			writer.Formatting=Formatting.Indented;
			doc.Save(writer);
			writer.Close();
		}

		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Set before saving so that messages still arriving from a running conversion go only
			// to the log.
			IsClosing=true;
			if (!NoSave)
			{
				if (ConfigFile)
					SaveToFile();
				else
					SaveToReg();
			}
		}

		/// <summary>
		/// Handles only storage and batch switches, and runs before the restore step so the right
		/// registry key or file is read.
		/// </summary>
		void DetermineProfile()
		{
			foreach (string a in args)
			{
				// The lowercased copy is used for the exact-match switches below, so "/NoSave" and
				// "/nosave" are equivalent.
				string x=a.ToLower();
				if (a.IndexOf("/")==0)
				{
					a.Remove(0,1);
					Match o=ArgRE.Match(a);
					string arg=o.Groups[1].Value.ToLower();
					if (arg=="profile" || arg=="conffile")
					{
						// The name is lowercased, so "/profile:Work" and "/profile:work" select
						// the same subkey.
						ProfileName=o.Groups[2].Value.ToLower();
						if (arg=="conffile")
						{
							ConfigFile=true;
						}
						if (ProfileName.Length==0)
						{
							ProfileName="default";
						}
						// "/profile:restoredefaults" behaves like /restoredefaults and keeps the
						// default profile name.
						if (ProfileName=="restoredefaults")
						{
							RestoreFactory=true;
							ProfileName="default";
						}
					}
				}
				if (x=="/restoredefaults")
				{
					RestoreFactory=true;
				}
				else if (x=="/nosave")
				{
					NoSave=true;
				}
				else if (x=="/run")
				{
					ArgRun=true;
				}
				else if (x=="/close")
				{
					ArgClose=true;
				}
				else if (x=="/batch")
				{
					NoSave=true;
					ArgRun=true;
					ArgClose=true;
				}
				// Checked after every argument, so /conffile with no name uses "default.xml" in
				// the current directory.
				if (ConfigFile && ProfileName=="default")
					ProfileName="default.xml";
			}
		}


		/// <summary>
		/// Switches to an XML file named democonf.xml under the user's application-data folder, in
		/// a subfolder named after CompName. Because ConfigFile becomes true, closing the form
		/// saves to that file as well.
		/// </summary>
		private void FallbackToConfig()
		{
			string path=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),CompName);
			Directory.CreateDirectory(path);
			ProfileName=Path.Combine(path,"democonf.xml");
			ConfigFile=true;
			RestoreFromFile();
		}

		private void RestoreFromReg()
		{
			RegistryKey HP=null;
			try
			{
				HP=OpenRegKey();
			}
			catch
			{
				// Fallback into a config file mode in those cases
				// where registry writes are not authorized.
				FallbackToConfig();
				return;
			}
			// Each control is restored separately, so a value of an unexpected type skips only
			// that control.
			foreach (object o in SaveControls)
			{
				try
				{
					SetProfileControlValue(o,HP);
				}
				catch
				{
				}
			}
			HP.Close();
		}

		/// <summary>
		/// Any failure, such as a missing file, malformed XML or a node without a name attribute,
		/// leaves the controls at their current values.
		/// </summary>
		private void RestoreFromFile()
		{
			try
			{
				XmlDocument doc=new XmlDocument();
				doc.XmlResolver=null;
				doc.Load(ProfileName);
				foreach (XmlNode company in doc.DocumentElement.ChildNodes)
				{
					if (company.Attributes.GetNamedItem("name").Value==CompName)
					{
						foreach (XmlNode product in company.ChildNodes)
						{
							if (product.Attributes.GetNamedItem("name").Value==InternalName)
							{
								foreach (XmlNode n in product.ChildNodes)
								{
									foreach (object o in SaveControls)
									{
										// Element names must equal the control Names registered in
										// PrepareControlRefs.
										if (n.Name==((Control)o).Name)
										{
											SetCmdLineControlValue(o,n.InnerText);
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception )
			{
			}
		}

		/// <summary>
		/// "/name:value" sets the persisted control whose Name equals the lowercased switch, which
		/// works because every registered control Name is lower case. For example "/outformat:1"
		/// selects HTML 3.2 and "/noimages" checks that box. Plain arguments are input files,
		/// joined with '|'.
		/// </summary>
		void ParseCmdLine()
		{
			bool overrideSpecified=false;
			bool inSpecified=false;
			// we use regular expressions instead of StreamTokenizer

			bool firstFilename=false;
			foreach (string a in args)
			{
				if (a.IndexOf("/")==0)
				{
					a.Remove(0,1);
					Match o=ArgRE.Match(a);
					string arg=o.Groups[1].Value.ToLower();
					foreach (object w in SaveControls)
					{
						if (((Control)w).Name==arg)
						{
							SetCmdLineControlValue(w,o.Groups[2].Value);
						}
					}
					if (arg=="outfile")
					{
						overrideSpecified=true;
					}
					else if (arg=="infile")
					{
						inSpecified=true;
					}
				}
				else
				{
					// only two possibilities, either first or multiple
					if (!firstFilename)
					{
						infile.Text=a;
					}
					else
					{
						infile.Text=infile.Text+"|"+a;
					}
					inSpecified=true;
					firstFilename=true;
				}
			}
			// An explicit /outfile switches to manual naming, so the MakeOutFilename call below
			// keeps the given output.
			if (overrideSpecified)
			{
				SetCmdLineControlValue(noautofilename,"1");
			}
			// Output paths are derived only when an input was given; this must run after manual
			// mode has been decided.
			if (inSpecified)
			{
				MakeOutFilename();
			}
		}

		private void BatchParameters()
		{
			// start automatic execution here
			if (ArgRun)
			{
				RunConversion();
			}
			// If RunConversion started no thread (for example because no input was given), the
			// form closes immediately; otherwise ConvertFiles closes it when the batch ends.
			if (ArgClose && newThread==null)
			{
				Close();
				System.Windows.Forms.Application.Exit();
			}
		}

		#endregion

		/// <summary>
		/// Called when form is actually painted
		/// We're doing such fundamental stuff like
		/// batch execution here which will need GUI updates
		/// too...
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			// Runs after the constructor, when the window handle exists, so the conversion
			// thread's Invoke calls have a target.
			BatchParameters();
		}

		private void outformat_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string extension=GetOutputExtension(false);
			// Image 0 is used for text output and image 1 for any HTML variant.
			pictureBox1.Image=imageList1.Images[extension=="txt"?0:1];
			label2.Text=extension.ToUpper()+" file path:";

			// Output paths are rewritten only in automatic naming mode, and not while the
			// constructor is filling the controls.
			if (!noautofilename.Checked && !IsBootstrapping)
				EnsureOutExtension();
		}

		/// <summary>
		/// Opens the validator's upload page in the default browser; the link label and two other
		/// pictures share this handler.
		/// </summary>
		private void pictureBox3_Click(object sender, System.EventArgs e)
		{
			Process.Start("http://validator.w3.org/#validate_by_upload");
		}

		private void linkLabel2_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			pictureBox3_Click(null,null);
		}

		private void pictureBox6_Click(object sender, System.EventArgs e)
		{
			Process.Start(OrderUrl);
		}

		private void Form1_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Copy is allowed if any dropped file has a listed extension; the break only ends the
			// inner extension loop.
			e.Effect = DragDropEffects.None; 
			if(e.Data.GetDataPresent(DataFormats.FileDrop)) 
			{
				Array s=e.Data.GetData(DataFormats.FileDrop) as Array;
				if (s==null)
					return;
				foreach (string o in s)
				foreach(string ext in InputExts)
				{
					if(Path.GetExtension(o).ToUpper() == ext)
					{
						e.Effect = DragDropEffects.Copy;
						break;
					}
				}
			}
		}
		/// <summary>
		/// Only files with a listed extension are added to infile; other dropped files are ignored.
		/// </summary>
		private void Form1_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if(e.Data.GetDataPresent(DataFormats.FileDrop)) 
			{
				Array s=e.Data.GetData(DataFormats.FileDrop) as Array;
				if (s==null)
					return;
				bool first=false;
				foreach (string o in s)
				foreach(string ext in InputExts)
				{
					if(Path.GetExtension(o).ToUpper() == ext)
					{
						if (!first)
						{
							infile.Text=o;
						}
						else
						{
							infile.Text=infile.Text+"|"+o;
						}
						first=true;
					}
				}
				// Regenerates the outputs from the new inputs, unless manual naming is on.
				MakeOutFilename();
			}
		}

		/// <summary>
		/// A click on the status text shows the log, which keeps entries from earlier messages.
		/// </summary>
		private void statusBar1_PanelClick(object sender, System.Windows.Forms.StatusBarPanelClickEventArgs e)
		{
			Log.Show();
		}

		#region Conversion Support

		/// <summary>
		/// Returns 1 for a ".rtf" extension. Otherwise it reads the first 10 characters and returns
		/// 0 if they begin with "{\rtf1", or -1 for no match or a read error. For example,
		/// "notes.txt" starting "{\rtf1\ansi" yields 0.
		/// </summary>
		int AnalyzeInputFile(string InputFilename)
		{
			string[] inps={"{\\rtf1"};

			// by extension
			string inExt=Path.GetExtension(InputFilename).ToLower();
			if (inExt == ".rtf")
			{
				return 1;
			}

			try
			{
				using(StreamReader sr=new StreamReader(InputFilename))
				{
					char[] buf=new char[10];
					sr.Read(buf,0,10);

					string s=new string(buf);
					foreach (string test in inps)
					{
						if (s.Substring(0,test.Length)==test)
							return inps[0]==test?0:1;
					}
				}
			}
			catch
			{
			}
			return -1;
		}


		int  ProcessInputFile(int format,string InputFilename,string OutputFilename)
		{

			// Relative paths are resolved against the process's current directory before they
			// reach the converter.
			InputFilename=Path.GetFullPath(InputFilename);
			OutputFilename=Path.GetFullPath(OutputFilename);
			return Conv.ConvertFile(InputFilename,OutputFilename);
		}

		void ChangedExpert()
		{
			// 234 is the collapsed height, which hides the two option groups below the Convert
			// row.
			int h=expert.Checked?SavedHeight:234;

			button2.Text=expert.Checked?"▲ Hide details":"▼ Show details";

			// The groups are hidden during the resize and shown again afterwards according to the
			// new state.
			groupBox1.Visible=false;
			groupBox2.Visible=false;

			// The limits are updated before Size because the form's size is clamped to its current
			// minimum and maximum.
			MaximumSize=new Size(640,h);
			MinimumSize=new Size(640,h);
			Size=new Size(640,h);

			groupBox1.Visible=expert.Checked;
			groupBox2.Visible=expert.Checked;
		}

		private void ProcessSettings()
		{
			ChangedExpert();
			// Re-runs the format handler so the icon, label text and output extension match the
			// restored combo value.
			outformat_SelectedIndexChanged(this,null);

			System.Windows.Forms.Application.DoEvents();
		}

		/// <summary>
		/// Adding a control here makes it persisted, resettable and settable by "/name:value"; its
		/// Name is also its registry value name and XML element name.
		/// </summary>
		private void PrepareControlRefs()
		{
			SaveControls.Add(infile);
			SaveControls.Add(outfile);
			SaveControls.Add(outformat);
			SaveControls.Add(expert);
			SaveControls.Add(noautofilename);
			SaveControls.Add(noshellopen);
			SaveControls.Add(ptags);
			
			SaveControls.Add(noimages);
			SaveControls.Add(imginhtml);

			SaveControls.Add(bodyinner);
			SaveControls.Add(specialnumeric);
		}

		private void InitializeConv()
		{
			Conv=new SautinSoft.RtfToHtml();

		}
	
		/// <summary>
		/// return -1 on error
		/// </summary>
		/// <param name="OurExtension"></param>
		/// <param name="OutputFilename"></param>
		/// <param name="OutputDir"></param>
		/// <returns></returns>
		int ApplySettings(string OurExtension,string OutputFilename, string OutputDir)
		{
			// Option checkboxes are copied to the converter before every file, so changes made
			// during a batch apply to the files still to be converted.
			Conv.ImageStyle.IncludeImageInHtml=imginhtml.Checked;
			Conv.ImageStyle.PreserveImages=!noimages.Checked;
			
			Conv.HtmlParts=bodyinner.Checked?
				SautinSoft.RtfToHtml.eHtmlParts.OnlyBody
				:SautinSoft.RtfToHtml.eHtmlParts.AllHtml;
			Conv.UseNumericCharacterReference=specialnumeric.Checked;
			Conv.TagStyle.ParagraphTag=ptags.Checked?
				SautinSoft.RtfToHtml.eTags.P:SautinSoft.RtfToHtml.eTags.Br;

			// The cases follow the order of the combo's Items list (Text, 3.2, 4.01, 5.0, XHTML);
			// an index of -1 leaves the converter's current format.
			switch (outformat.SelectedIndex)
			{
				case 0:
					Conv.OutputFormat=SautinSoft.RtfToHtml.eOutputFormat.Text;
					break;
				case 1:
					Conv.OutputFormat=SautinSoft.RtfToHtml.eOutputFormat.Html_32;
					break;
				case 2:
					Conv.OutputFormat=SautinSoft.RtfToHtml.eOutputFormat.Html_401;
					break;
				case 3:
					Conv.OutputFormat=SautinSoft.RtfToHtml.eOutputFormat.Html_5_0;
					break;
				case 4:
					Conv.OutputFormat=SautinSoft.RtfToHtml.eOutputFormat.Xhtml_10;
					break;
			}

			return 0;
		}

		private string GetOutputExtension(bool uppercase)
		{
			// Chosen by the displayed text: only "to Text" gives "txt", and every other item, for
			// example "to XHTML 1.0", gives "html".
			string ret=outformat.Text=="to Text"?"txt":"html";
			return uppercase?ret.ToUpper():ret;
		}
		#endregion
	}
}
