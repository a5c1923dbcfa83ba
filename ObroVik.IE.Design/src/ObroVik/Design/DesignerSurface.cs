/*
 * Hosts a design view in a user control that stacks a command toolbar above a bottom-docked area
 * holding a help panel and an in-place pane manager, and sizes those parts around a separate
 * designer control passed in by the host. Toolbar clicks and help-link clicks go to the root
 * designer taken from the VisualDesigner, either by reflection on method names or through
 * IHelpPanel. The pane's size, position, open state and the large-icon and help flags are kept as
 * one comma-separated value under a per-user registry key. That value is restored when the client
 * size first becomes nonzero, and saved after splitter moves, toggles and BeforeDestroy.
 * LockUpdates and clienSizeRestored order these steps, and custom window messages request
 * restores, collapses, refreshes and closes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Microsoft.Win32;

using ObroVik.Projects.Common;

namespace ObroVik.Design
{
	/// <summary>
	/// This window contains the main design window
	/// </summary>
	internal class DesignerSurface : UserControl
	{
		/// <summary>
		/// While true, RefreshClientSize returns at once and the first-size restore is put off.
		/// RestoreSize and RefreshClientSize set it around their own layout changes and clear it in
		/// finally blocks, so an exception can't leave it stuck on.
		/// </summary>
		public bool LockUpdates = false;

		/// <summary>
		/// Set once the first restore has been started. Until then, splitter moves and
		/// BeforeDestroy do not call SaveSize, so the untouched default layout can't overwrite the
		/// stored record.
		/// </summary>
		private bool clienSizeRestored = false;
		private Container components = null;
		private DesignerPaneManager bottomPaneManager;

		private System.Windows.Forms.Control vsDesigner;
		private ImageList activeImageListSmall;
		private ImageList activeImageListLarge;

		private ToolStrip mainToolBar;
		private ToolStripButton helpButton;

		/// <summary>
		/// Lower bound for the bottom pane. It is also used as the splitter's MinSize and as part
		/// of MinExtra, and RestoreSize clamps stored heights to it.
		/// </summary>
		private int minBottomDesignerHeight = 50;
		/// <summary>
		/// When the separate designer control is shorter than this, RefreshClientSize takes space
		/// back from the bottom pane and hides the bottom layout and the toolbar.
		/// </summary>
		private int minVSDesignerHeight = 80;

		/// <summary>
		/// Changed through BottomDesignerVisibility. When false, UpdateBottomDesignerSize leaves
		/// out the pane height and SaveSize records a Closed state with zero sizes.
		/// </summary>
		private bool bottomDesignerEnabled = true;
		private bool topPanelEnabled = true;

		private ImageList imageListLarge;
		/// <summary>
		/// Taken from visualDesigner.RootDesigner. Commands are called on it by method name through
		/// reflection, and it is cast to IHelpPanel for help verbs.
		/// </summary>
		private object rootDesigner;
		private IOleServiceProvider services;
		private Splitter splitter1;
		private Splitter splitter2;
		private Size defaultToolStripButtonSize = new Size(23, 22);
		private Size largeToolStripButtonSize = new Size(36, 36);
		private Size largeToolStripDropDownSize = new Size(45, 36);

		private ContextMenuStrip iconsCTX;
		private ToolStripMenuItem showLargeIconsMenuItem;
		private ToolStripSeparator toolBarButton25;

		private string dteVersion = string.Empty;

		/// <summary>
		/// Name of the registry value that holds this surface's layout record, so surfaces with
		/// different names keep separate records.
		/// </summary>
		private string windowName = "IEDesignerSurface";

		private ImageList imageListSmall;

		public BottomLayout BottomLayout;
		public BottomUISplitter BottomUISplitter;

		private IDesignerHost designerHost;

		public DesignerSurface()
		{
			//
			// This call is required by the Windows.Forms Designer.
			//
			InitializeComponent();
		}

		public DesignerSurface(VisualDesigner visualDesigner,
                               IOleServiceProvider services,
                               IDesignerHost designerHost,
                               System.Windows.Forms.Control vsDesigner,
                               string windowName, string dteVersion)
		{
			//
			// This call is required by the Windows.Forms Designer.
			//
			InitializeComponent();
			// visualDesigner must be non-null, because RootDesigner is read from it on the next
			// line. Nothing is laid out or restored here; that waits for Load and the first
			// ClientSizeChanged.
			this.visualDesigner = visualDesigner;
			this.rootDesigner = this.visualDesigner.RootDesigner;
			this.services = services;
			this.vsDesigner = vsDesigner;
			this.designerHost = designerHost;
			this.windowName = windowName;
			this.dteVersion = dteVersion;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// SystemEvents is static and holds its handlers, so the subscription made in Load is
			// removed here; otherwise the disposed control would stay referenced and keep getting
			// color changes.
			if (disposing)
			{
				Microsoft.Win32.SystemEvents.UserPreferenceChanged -= new Microsoft.Win32.UserPreferenceChangedEventHandler(OnUserPreferenceChanged);

				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DesignerSurface));
			this.mainToolBar = new System.Windows.Forms.ToolStrip();
			this.iconsCTX = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.showLargeIconsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.imageListSmall = new System.Windows.Forms.ImageList(this.components);
			this.mainMenuButton = new System.Windows.Forms.ToolStripButton();
			this.shortcutButton = new System.Windows.Forms.ToolStripButton();
			this.advbarButton = new System.Windows.Forms.ToolStripButton();
			this.eventsButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.editBarsButton = new System.Windows.Forms.ToolStripButton();
			this.editCommandsButton = new System.Windows.Forms.ToolStripButton();
			this.editCTXButton = new System.Windows.Forms.ToolStripButton();
			this.editToolbarsButton = new System.Windows.Forms.ToolStripButton();
			this.toolBarButton25 = new System.Windows.Forms.ToolStripSeparator();
			this.helpButton = new System.Windows.Forms.ToolStripButton();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.imageListLarge = new System.Windows.Forms.ImageList(this.components);
			this.BottomLayout = new ObroVik.Design.BottomLayout();
			this.BottomUISplitter = new ObroVik.Design.BottomUISplitter();
			this.imageListLarge_11 = new System.Windows.Forms.ImageList(this.components);
			this.imageListSmall_11 = new System.Windows.Forms.ImageList(this.components);
			this.mainToolBar.SuspendLayout();
			this.iconsCTX.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainToolBar
			// 
			this.mainToolBar.ContextMenuStrip = this.iconsCTX;
			this.mainToolBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.mainToolBar.ImageList = this.imageListSmall;
			this.mainToolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mainMenuButton,
            this.shortcutButton,
            this.advbarButton,
            this.eventsButton,
            this.toolStripSeparator1,
            this.editBarsButton,
            this.editCommandsButton,
            this.editCTXButton,
            this.editToolbarsButton,
            this.toolBarButton25,
            this.helpButton});
			this.mainToolBar.Location = new System.Drawing.Point(0, 2);
			this.mainToolBar.Name = "mainToolBar";
			this.mainToolBar.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.mainToolBar.Size = new System.Drawing.Size(913, 25);
			this.mainToolBar.TabIndex = 0;
			this.mainToolBar.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.mainToolBar_ItemClicked);
			// 
			// iconsCTX
			// 
			this.iconsCTX.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showLargeIconsMenuItem});
			this.iconsCTX.Name = "iconsCTX";
			this.iconsCTX.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
			this.iconsCTX.Size = new System.Drawing.Size(164, 26);
			this.iconsCTX.Text = "Show large icons";
			// 
			// showLargeIconsMenuItem
			// 
			this.showLargeIconsMenuItem.Name = "showLargeIconsMenuItem";
			this.showLargeIconsMenuItem.Size = new System.Drawing.Size(163, 22);
			this.showLargeIconsMenuItem.Text = "Show large icons";
			this.showLargeIconsMenuItem.Click += new System.EventHandler(this.showLargeIconsMenuItem_Click);
			// 
			// imageListSmall
			// 
			this.imageListSmall.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListSmall.ImageStream")));
			this.imageListSmall.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListSmall.Images.SetKeyName(0, "help_panel_16.ico");
			this.imageListSmall.Images.SetKeyName(1, "AdvancedBarsManager_16x16.ico");
			this.imageListSmall.Images.SetKeyName(2, "HtmlEvents_16x16.ico");
			this.imageListSmall.Images.SetKeyName(3, "MainMenu_16x16.png");
			this.imageListSmall.Images.SetKeyName(4, "Shortcut_16x16.ico");
			this.imageListSmall.Images.SetKeyName(5, "editBars_16x16.png");
			this.imageListSmall.Images.SetKeyName(6, "editCommands_16x16.png");
			this.imageListSmall.Images.SetKeyName(7, "editCTX_16x16.png");
			this.imageListSmall.Images.SetKeyName(8, "editToolbars_16x16.png");
			// 
			// mainMenuButton
			// 
			this.mainMenuButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.mainMenuButton.ImageIndex = 3;
			this.mainMenuButton.Name = "mainMenuButton";
			this.mainMenuButton.Size = new System.Drawing.Size(23, 22);
			this.mainMenuButton.ToolTipText = "ADXIEMainMenu\nAllows adding custom items to IE main menu.";
			// 
			// shortcutButton
			// 
			this.shortcutButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.shortcutButton.ImageIndex = 4;
			this.shortcutButton.Name = "shortcutButton";
			this.shortcutButton.Size = new System.Drawing.Size(23, 22);
			this.shortcutButton.ToolTipText = "ADXIEKeyboardShortcut\nAllows intercepting a specified keyboard shortcut.";
			// 
			// advbarButton
			// 
			this.advbarButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.advbarButton.ImageIndex = 1;
			this.advbarButton.Name = "advbarButton";
			this.advbarButton.Size = new System.Drawing.Size(23, 22);
			this.advbarButton.ToolTipText = "ADXIEAdvancedBarsManager\nEnables the developer to create Advanced IE Bars in IE7-IE11.";
			// 
			// eventsButton
			// 
			this.eventsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.eventsButton.ImageIndex = 2;
			this.eventsButton.Name = "eventsButton";
			this.eventsButton.Size = new System.Drawing.Size(23, 22);
			this.eventsButton.ToolTipText = "ADXIEHTMLDocEvents\nAllows intercepting HTML events.";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// editBarsButton
			// 
			this.editBarsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.editBarsButton.ImageIndex = 5;
			this.editBarsButton.Name = "editBarsButton";
			this.editBarsButton.Size = new System.Drawing.Size(23, 22);
			this.editBarsButton.ToolTipText = "Edit Bar Items";
			// 
			// editCommandsButton
			// 
			this.editCommandsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.editCommandsButton.ImageIndex = 6;
			this.editCommandsButton.Name = "editCommandsButton";
			this.editCommandsButton.Size = new System.Drawing.Size(23, 22);
			this.editCommandsButton.ToolTipText = "Edit Command Items";
			// 
			// editCTXButton
			// 
			this.editCTXButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.editCTXButton.ImageIndex = 7;
			this.editCTXButton.Name = "editCTXButton";
			this.editCTXButton.Size = new System.Drawing.Size(23, 22);
			this.editCTXButton.ToolTipText = "Edit Context Menu Items";
			// 
			// editToolbarsButton
			// 
			this.editToolbarsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.editToolbarsButton.ImageIndex = 8;
			this.editToolbarsButton.Name = "editToolbarsButton";
			this.editToolbarsButton.Size = new System.Drawing.Size(23, 22);
			this.editToolbarsButton.ToolTipText = "Edit Toolbar Items";
			// 
			// toolBarButton25
			// 
			this.toolBarButton25.Name = "toolBarButton25";
			this.toolBarButton25.Size = new System.Drawing.Size(6, 25);
			// 
			// helpButton
			// 
			this.helpButton.Checked = true;
			this.helpButton.CheckOnClick = true;
			this.helpButton.CheckState = System.Windows.Forms.CheckState.Checked;
			this.helpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.helpButton.ImageIndex = 0;
			this.helpButton.Name = "helpButton";
			this.helpButton.Size = new System.Drawing.Size(23, 22);
			this.helpButton.ToolTipText = "Help panel";
			this.helpButton.CheckedChanged += new System.EventHandler(this.helpButton_CheckedChanged);
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.SystemColors.ControlDark;
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Enabled = false;
			this.splitter1.Location = new System.Drawing.Point(0, 27);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(913, 1);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// splitter2
			// 
			this.splitter2.BackColor = System.Drawing.SystemColors.ControlDark;
			this.splitter2.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter2.Enabled = false;
			this.splitter2.Location = new System.Drawing.Point(0, 1);
			this.splitter2.Name = "splitter2";
			this.splitter2.Size = new System.Drawing.Size(913, 1);
			this.splitter2.TabIndex = 1;
			this.splitter2.TabStop = false;
			// 
			// imageListLarge
			// 
			this.imageListLarge.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListLarge.ImageStream")));
			this.imageListLarge.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListLarge.Images.SetKeyName(0, "help_panel_32.ico");
			this.imageListLarge.Images.SetKeyName(1, "AdvancedBarsManager_32x32.ico");
			this.imageListLarge.Images.SetKeyName(2, "HtmlEvents_32x32.ico");
			this.imageListLarge.Images.SetKeyName(3, "MainMenu_32x32.png");
			this.imageListLarge.Images.SetKeyName(4, "Shortcut_32x32.ico");
			this.imageListLarge.Images.SetKeyName(5, "editBars_32x32.png");
			this.imageListLarge.Images.SetKeyName(6, "editCommands_32x32.png");
			this.imageListLarge.Images.SetKeyName(7, "editCTX_32x32.png");
			this.imageListLarge.Images.SetKeyName(8, "editToolbars_32x32.png");
			// 
			// BottomLayout
			// 
			this.BottomLayout.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.BottomLayout.Location = new System.Drawing.Point(0, 101);
			this.BottomLayout.Margin = new System.Windows.Forms.Padding(4);
			this.BottomLayout.Name = "BottomLayout";
			this.BottomLayout.Size = new System.Drawing.Size(913, 50);
			this.BottomLayout.TabIndex = 2;
			// 
			// BottomUISplitter
			// 
			this.BottomUISplitter.BackColor = System.Drawing.SystemColors.ControlDark;
			this.BottomUISplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.BottomUISplitter.Location = new System.Drawing.Point(0, 96);
			this.BottomUISplitter.Name = "BottomUISplitter";
			this.BottomUISplitter.Size = new System.Drawing.Size(913, 5);
			this.BottomUISplitter.TabIndex = 3;
			this.BottomUISplitter.TabStop = false;
			// 
			// imageListLarge_11
			// 
			this.imageListLarge_11.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListLarge_11.ImageStream")));
			this.imageListLarge_11.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListLarge_11.Images.SetKeyName(0, "help_panel_32x32-11.ico");
			this.imageListLarge_11.Images.SetKeyName(1, "AdvancedBars_32x32-11.ico");
			this.imageListLarge_11.Images.SetKeyName(2, "HtmlEvents_32x32-11.ico");
			this.imageListLarge_11.Images.SetKeyName(3, "MainMenu_32x32-11.ico");
			this.imageListLarge_11.Images.SetKeyName(4, "Shortcut_32x32-11.ico");
			this.imageListLarge_11.Images.SetKeyName(5, "editBars_32x32-11.ico");
			this.imageListLarge_11.Images.SetKeyName(6, "editCommands_32x32-11.ico");
			this.imageListLarge_11.Images.SetKeyName(7, "editCTX_32x32-11.ico");
			this.imageListLarge_11.Images.SetKeyName(8, "editToolbars_32x32-11.ico");
			// 
			// imageListSmall_11
			// 
			this.imageListSmall_11.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListSmall_11.ImageStream")));
			this.imageListSmall_11.TransparentColor = System.Drawing.Color.Transparent;
			this.imageListSmall_11.Images.SetKeyName(0, "help_panel_16x16-11.ico");
			this.imageListSmall_11.Images.SetKeyName(1, "AdvancedBars_16x16-11.ico");
			this.imageListSmall_11.Images.SetKeyName(2, "HtmlEvents_16x16-11.ico");
			this.imageListSmall_11.Images.SetKeyName(3, "MainMenu_16x16-11.ico");
			this.imageListSmall_11.Images.SetKeyName(4, "Shortcut_16x16-11.ico");
			this.imageListSmall_11.Images.SetKeyName(5, "editBars_16x16-11.ico");
			this.imageListSmall_11.Images.SetKeyName(6, "editCommands_16x16-11.ico");
			this.imageListSmall_11.Images.SetKeyName(7, "editCTX_16x16-11.ico");
			this.imageListSmall_11.Images.SetKeyName(8, "editToolbars_16x16-11.ico");
			// 
			// DesignerSurface
			// 
			this.Controls.Add(this.BottomUISplitter);
			this.Controls.Add(this.BottomLayout);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.mainToolBar);
			this.Controls.Add(this.splitter2);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "DesignerSurface";
			this.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
			this.Size = new System.Drawing.Size(913, 151);
			this.Load += new System.EventHandler(this.DesignerSurface_Load);
			this.VisibleChanged += new System.EventHandler(this.DesignerSurface_VisibleChanged);
			this.ClientSizeChanged += new System.EventHandler(this.DesignerSurface_ClientSizeChanged);
			this.mainToolBar.ResumeLayout(false);
			this.mainToolBar.PerformLayout();
			this.iconsCTX.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region properties
		public string DTEVersion
		{
			get { return dteVersion; }
		}

		public int MinBottomDesignerHeight
		{
			get { return minBottomDesignerHeight; }
		}

		/// <summary>
		/// Setting this changes helpButton.Checked, which runs helpButton_CheckedChanged, so it
		/// also resizes the bottom area and saves the layout.
		/// </summary>
		public bool IsHelpPanelVisible
		{
			get { return this.helpButton != null ? this.helpButton.Checked : false; }
			set { if (this.helpButton != null) this.helpButton.Checked = value; }
		}
		#endregion

		/// <summary>
		/// Returns the integer before the first dot, e.g. "12.0" gives 12. If that part isn't
		/// numeric, Convert throws, the exception is swallowed and 8 is returned, which selects the
		/// first image set.
		/// </summary>
		private int GetMajorDTEVersion()
		{
			try
			{
				string[] parts = this.dteVersion.Split(new char[] { '.' });
				if (parts.Length > 0)
					return Convert.ToInt32(parts[0]);
			}
			catch (Exception) { }
			
			return 8;
		}

		private ImageList imageListSmall_11;
		private ImageList imageListLarge_11;
		private ToolStripButton mainMenuButton;
		private ToolStripButton shortcutButton;
		private ToolStripButton advbarButton;
		private ToolStripButton eventsButton;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton editCTXButton;
		private ToolStripButton editBarsButton;
		private ToolStripButton editToolbarsButton;
		private ToolStripButton editCommandsButton;
		private VisualDesigner visualDesigner;
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		extern static int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

		private void DesignerSurface_Load(object sender, System.EventArgs e)
		{
			// Versions up to 10 use the first pair of image lists and later ones use the "_11"
			// pair. Both pairs hold the same nine keys in the same order, so the ImageIndex values
			// set on the buttons stay valid with either pair.
			if (GetMajorDTEVersion() <= 10)
			{
				activeImageListSmall = this.imageListSmall;
				activeImageListLarge = this.imageListLarge;
			}
			else
			{
				activeImageListSmall = this.imageListSmall_11;
				activeImageListLarge = this.imageListLarge_11;
			}

			// The active lists must be chosen before ChangeIconsSize can run, because it reads
			// activeImageListLarge and activeImageListSmall. RestoreSize may later switch the size
			// from the stored flag.
			if (showLargeIconsMenuItem.Checked)
				mainToolBar.ImageList = activeImageListLarge;
			else
				mainToolBar.ImageList = activeImageListSmall;

			this.splitter2.Visible = false;
            this.BottomUISplitter.MinSize = this.MinBottomDesignerHeight;
			this.BottomUISplitter.SplitterMoved += new SplitterEventHandler(DesignerSurface_BottomUISplitterMoved);
			// MinExtra keeps room above the splitter for the minimum pane height plus the top
			// chrome. Example: 50 + toolbar 25 + padding 1 + splitter1 1 + parent top margin 0 =
			// 77. Without the toolbar it is 51. DesignerSurface_VisibleChanged repeats this
			// because these heights can differ once the control is shown.
			if (this.topPanelEnabled)
				this.BottomUISplitter.MinExtra = this.MinBottomDesignerHeight + this.mainToolBar.Height + this.Padding.Top + this.splitter1.Height + this.Parent.Margin.Top;
			else
				this.BottomUISplitter.MinExtra = this.MinBottomDesignerHeight + this.Padding.Top + this.Parent.Margin.Top;

			// Help panel
			this.BottomLayout.HelpToolStrip.ItemClicked += new ToolStripItemClickedEventHandler(HelpToolStrip_ItemClicked);
			// Forwards help panel visibility to the root designer through IHelpPanel.
			this.BottomLayout.HelpPanel.VisibleChanged += new EventHandler(HelpPanel_VisibleChanged);

			this.BottomLayout.VersionLabel.IsLink = true;
			this.BottomLayout.VersionLabel.Text = "Version: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
			this.BottomLayout.VersionLabel.Click += new EventHandler(VersionLabel_Click);

			if (this.rootDesigner != null)
			{
				IHelpPanel hpp = this.rootDesigner as IHelpPanel;
				if (hpp != null)
				{
					SortedList helpPanelVerbs = hpp.GetVerbs();
					if (helpPanelVerbs != null)
					{
						// Each verb adds a disabled half-width button as a spacer, then a link
						// label. The label's Tag is the verb's index, which
						// HelpToolStrip_ItemClicked passes back to ExecuteVerb. A verb with empty
						// text still gets its slot but stays hidden, so the indexes stay in line.
						for(int i = 0; i < helpPanelVerbs.Count; i++)
						{
							ToolStripButton leftButton = new ToolStripButton();
							leftButton.AutoSize = false;
							leftButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
							leftButton.Enabled = false;
							leftButton.Width /= 2;
							this.BottomLayout.HelpToolStrip.Items.Add(leftButton);

							ToolStripLabel link = new ToolStripLabel();
							link.Text = (string)helpPanelVerbs[i];
							link.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
							link.IsLink = true;
							link.LinkBehavior = LinkBehavior.HoverUnderline;
							link.Tag = i;
							link.ImageIndex = i + 2;
							if (String.IsNullOrEmpty(link.Text))
								link.Visible = false;

							this.BottomLayout.HelpToolStrip.Items.Add(link);
						}
					}
				}
			}

			// UpdateColors runs after the verb links are added, so they get the themed link colors
			// too.
			Microsoft.Win32.SystemEvents.UserPreferenceChanged += new Microsoft.Win32.UserPreferenceChangedEventHandler(this.OnUserPreferenceChanged);
			this.UpdateColors();
		}

		private void OnUserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
		{
			if (e.Category == Microsoft.Win32.UserPreferenceCategory.Color ||
				e.Category == Microsoft.Win32.UserPreferenceCategory.VisualStyle)
				this.UpdateColors();
		}

		/// <summary>
		/// Reads Visual Studio theme values from IUIService.Styles, which is reached through the
		/// OLE service provider. With no service provider or no IUIService, nothing changes.
		/// </summary>
		private void UpdateColors()
		{
            if (services != null)
			{
				using (ServiceProvider srp = new ServiceProvider(this.services))
				{
					IUIService sevent = srp.GetService(typeof(IUIService)) as IUIService;
					if (sevent != null)
					{
						Color borderColor = (Color)sevent.Styles["VsColorToolWindowBorder"];
						ToolStripProfessionalRenderer tspr = sevent.Styles["VsToolWindowRenderer"] as ToolStripProfessionalRenderer;
						if (tspr != null)
						{
							// Each strip gets its own renderer instance built on a VSColorTable
							// from the host's color table and border color. The help strip and
							// main toolbar have rounded edges turned off; the context menu keeps
							// the default.
							this.iconsCTX.Renderer = new ToolStripProfessionalRenderer(new VSColorTable(tspr.ColorTable, borderColor));

							ToolStripProfessionalRenderer ts = new ToolStripProfessionalRenderer(new VSColorTable(tspr.ColorTable, borderColor));
							ts.RoundedEdges = false;
							this.BottomLayout.HelpToolStrip.Renderer = ts;


							ts = new ToolStripProfessionalRenderer(new VSColorTable(tspr.ColorTable, borderColor));
							ts.RoundedEdges = false;
							this.mainToolBar.Renderer = ts;
						}
						Color normal = (Color)sevent.Styles["VsColorPanelHyperLink"];
						Color bold = (Color)sevent.Styles["VsColorPanelHyperLinkPressed"];
						// Every ToolStripLabel on the help strip is recolored, which covers the
						// verb links and any other labels on that strip.
						foreach (ToolStripItem item in this.BottomLayout.HelpToolStrip.Items)
						{
							if (item is ToolStripLabel)
							{
								(item as ToolStripLabel).LinkColor = normal;
								(item as ToolStripLabel).ActiveLinkColor = bold;
							}
						}
					}
				}
			}
		}

		private void VersionLabel_Click(object sender, EventArgs e)
		{
			if (this.rootDesigner != null)
			{
				// Finds a public "OnVerbAbout" method on the root designer by name. It selects the
				// root component first, then calls the method with (this, EventArgs.Empty). If no
				// such method exists, the click does nothing.
				MethodInfo mi = this.rootDesigner.GetType().GetMethod("OnVerbAbout");
				if (mi != null)
				{
					if (this.visualDesigner != null && this.designerHost != null)
						this.visualDesigner.SelectComponent(this.designerHost.RootComponent);
					mi.Invoke(this.rootDesigner, new object[] { this, EventArgs.Empty });
				}
			}
		}

		private void HelpPanel_VisibleChanged(object sender, EventArgs e)
		{
			IHelpPanel hpp = this.rootDesigner as IHelpPanel;
			if (hpp != null)
				hpp.VisibleChanged(this.BottomLayout.HelpPanel.Visible);
		}

		private void t_Tick(object sender, System.EventArgs e)
		{
			this.RestoreSize(false);
		}

		internal void ComponentTrayStateChanged(bool visible)
		{
		}

		private void DesignerSurface_BottomUISplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			// Saves the new pane height after the user drags the splitter, but only once a restore
			// has run.
			if (this.clienSizeRestored)
				this.SaveSize();
		}

		private void DesignerSurface_VisibleChanged(object sender, System.EventArgs e)
		{
			if (this.Visible)
				if (this.topPanelEnabled)
					this.BottomUISplitter.MinExtra = this.MinBottomDesignerHeight + this.mainToolBar.Height + this.Padding.Top + this.splitter1.Height + this.Parent.Margin.Top;
				else
					this.BottomUISplitter.MinExtra = this.MinBottomDesignerHeight + this.Padding.Top + this.Parent.Margin.Top;
		}

		internal void BeforeDestroy()
		{
			if (this.clienSizeRestored)
				this.SaveSize();
		}

		private void DesignerSurface_ClientSizeChanged(object sender, System.EventArgs e)
		{
			// The first nonzero height that arrives while unlocked sets clienSizeRestored before
			// calling RestoreSize. Size events raised during the restore therefore go to
			// RefreshClientSize instead of starting another restore. Later size changes only
			// refresh.
			if (!this.clienSizeRestored)
			{
				if (this.Height > 0 && !this.LockUpdates)
				{
					this.clienSizeRestored = true;
					this.RestoreSize(false);
				}
			}
			else
				this.RefreshClientSize();
		}

		private void RefreshClientSize()
		{
			// Returns at once when already locked, so nested calls made while a refresh or restore
			// changes sizes do nothing.
			if (this.LockUpdates) return;

			this.LockUpdates = true;
			try
			{
				// Shrinks the bottom pane so the designer control can reach its minimum. Example:
				// designer 60, min 80, offset 20. A pane of 150 leaves 130 ≥ 50, so the layout
				// shrinks by 20. A pane of 60 would leave 40, so it shrinks only by 10, to the 50
				// minimum. A designer height of 0 resets the pane to the minimum.
				if (this.bottomDesignerEnabled && (this.vsDesigner.Height < this.minVSDesignerHeight) &&
					(this.bottomPaneManager.CurrentState == DesignerPaneManager.DPState.Opened))
				{
					if (this.vsDesigner.Height == 0)
						this.UpdateBottomDesignerSize(this.MinBottomDesignerHeight);
					else
					{
						int offset = this.minVSDesignerHeight - this.vsDesigner.Height;
						if (this.bottomPaneManager.Height - offset >= this.MinBottomDesignerHeight)
							this.BottomLayout.Height -= offset;
						else
							this.BottomLayout.Height -= (this.bottomPaneManager.Height - this.MinBottomDesignerHeight);
					}
				}

				// Use HelpPanel Size for calculation
				if (this.bottomDesignerEnabled || this.helpButton.Checked)
				{
					// Hides the bottom layout, and the splitter if the pane is enabled, while the
					// designer is below its minimum. It shows them again only when the designer
					// would still keep its minimum after giving up their combined height. This gap
					// keeps the layout from flickering at the threshold.
					if (this.vsDesigner.Height < this.minVSDesignerHeight)
					{
						if (this.BottomLayout.Visible)
						{
							this.BottomLayout.Visible = false;
							if (this.bottomDesignerEnabled)
								this.BottomUISplitter.Visible = false;
						}
					}
					else if (!this.BottomLayout.Visible &&
						(this.vsDesigner.Height - (this.BottomLayout.Height + this.BottomUISplitter.Height) >= this.minVSDesignerHeight))
					{
						if (this.bottomDesignerEnabled)
							this.BottomUISplitter.Visible = true;
						this.BottomLayout.Visible = true;
					}
				}

				// Same hide/show rule for the toolbar and splitter1, applied only when the top
				// panel is enabled.
				if (this.vsDesigner.Height < this.minVSDesignerHeight)
				{
					if (this.topPanelEnabled && this.mainToolBar.Visible)
					{
						this.mainToolBar.Visible = false;
						this.splitter1.Visible = false;
					}
				}
				else if (this.topPanelEnabled && !this.mainToolBar.Visible &&
							(this.vsDesigner.Height - (this.mainToolBar.Height + this.splitter1.Height) >= this.minVSDesignerHeight))
				{
					this.mainToolBar.Visible = true;
					this.splitter1.Visible = true;
				}
			}
			finally
			{
				this.LockUpdates = false;
			}
		}

		/// <summary>
		/// The stored record is "width,height,left,top,state,largeIcons,help", and only height,
		/// state and the two flags are read here. If forceExpand is true, the stored state is
		/// ignored and the pane stays Opened.
		/// </summary>
		private void RestoreSize(bool forceExpand)
		{
			using (OBDELIXRegistry hklm = OBDELIXRegistry.CurrentUser.CreateKey("SOFTWARE\\ObroVik\\User Settings\\ObroVik for Internet Explorer and .NET\\"))
			{
				if (hklm.CurrentKey != null)
				{
					string sizeAsText = (string)hklm.CurrentKey.GetValue(this.windowName, string.Empty);
					if (sizeAsText != string.Empty)
					{
						string[] sizeAsArr = sizeAsText.Split(new char[] { ',' });
						if (sizeAsArr.Length >= 4)
						{
							try
							{
								this.LockUpdates = true;
								// Opened is set first, so a record with only four fields, or a
								// forced expand, restores an open pane.
								if (this.bottomDesignerEnabled)
									bottomPaneManager.CurrentState = DesignerPaneManager.DPState.Opened;

								// A non-numeric field makes Convert.ToInt32 throw. The finally
								// block still unlocks and refreshes, and the exception then
								// reaches the caller.
								if (sizeAsArr.Length >= 6)
								{
									int tmpInt;
									tmpInt = Convert.ToInt32(sizeAsArr[5].Trim());
									this.ChangeIconsSize((tmpInt == 1) ? true : false);
								}
								if (this.bottomDesignerEnabled && !forceExpand && (sizeAsArr.Length >= 5))
									this.bottomPaneManager.CurrentState = (DesignerPaneManager.DPState)Convert.ToInt32(sizeAsArr[4].Trim());

								if (sizeAsArr.Length >= 7)
								{
									int tmpInt;
									tmpInt = Convert.ToInt32(sizeAsArr[6].Trim());
									this.helpButton.Checked = (tmpInt == 1) ? true : false;
								}

								if (this.bottomDesignerEnabled)
								{
									if (this.bottomPaneManager.CurrentState == DesignerPaneManager.DPState.Opened)
									{
										this.BottomUISplitter.Enabled = true;
										int tmpInt;
										tmpInt = Convert.ToInt32(sizeAsArr[1].Trim());
										// Clamps the stored height. 0 means no height was ever
										// saved: it becomes half the designer height, e.g. 300
										// gives 150, or 50 if half is smaller. Any other value
										// below 50 becomes 50.
										if (tmpInt < this.MinBottomDesignerHeight)
										{
											if (tmpInt == 0)
											{
												tmpInt = this.vsDesigner.Height / 2;
												if (tmpInt < this.MinBottomDesignerHeight)
													tmpInt = this.MinBottomDesignerHeight;
											}
											else
												tmpInt = this.MinBottomDesignerHeight;
										}
										this.UpdateBottomDesignerSize(tmpInt);
									}
									else
									{
										// A closed pane shrinks to its header, and the splitter is
										// disabled so it can't be dragged open.
										this.BottomUISplitter.Enabled = false;
										this.UpdateBottomDesignerSize(this.bottomPaneManager.HeaderPanel.Height);
									}
								}
								else
									this.UpdateBottomDesignerSize(0);
							}
							finally
							{
								// Unlocks before refreshing, because RefreshClientSize does
								// nothing while locked.
								this.LockUpdates = false;
								this.RefreshClientSize();
							}
						}
					}
					else
					{
						// With no stored record, the pane starts closed at header height. SaveSize
						// then writes the first record.
						this.LockUpdates = true;
						try
						{
							if (this.bottomDesignerEnabled)
							{
								bottomPaneManager.CurrentState = DesignerPaneManager.DPState.Closed;
								this.UpdateBottomDesignerSize(this.bottomPaneManager.HeaderPanel.Height);
								this.BottomUISplitter.Enabled = false;
							}
							else
								this.UpdateBottomDesignerSize(0);
						}
						finally
						{
							this.LockUpdates = false;
							this.RefreshClientSize();
							this.SaveSize();
						}
					}
				}
			}
		}

		private void SaveSize()
		{
			bool deleteValue = false;
			using (OBDELIXRegistry hklm = OBDELIXRegistry.CurrentUser.CreateKey("SOFTWARE\\ObroVik\\User Settings\\ObroVik for Internet Explorer and .NET\\"))
			{
				if (hklm.CurrentKey != null)
				{
					if (deleteValue)
						hklm.CurrentKey.DeleteValue(this.windowName, false);
					else
					{
						int left = 0;
						int top = 0;
						int width = 0;
						int height = 0;
						DesignerPaneManager.DPState bdState = DesignerPaneManager.DPState.Closed;

						if (this.bottomDesignerEnabled)
						{
							width = this.bottomPaneManager.Width;
							height = this.bottomPaneManager.Height;
							left = this.bottomPaneManager.Left;
							top = this.bottomPaneManager.Top;
							bdState = this.bottomPaneManager.CurrentState;
						}

						// The open state writes the pane's current bounds, so the next restore
						// gets this height.
						if (bdState == DesignerPaneManager.DPState.Opened)
						{
							// Active Desinger size
							hklm.CurrentKey.SetValue(this.windowName, width.ToString() + "," + height.ToString() + "," + left.ToString() + "," + top.ToString() + "," + ((int)DesignerPaneManager.DPState.Opened).ToString() + "," + (this.showLargeIconsMenuItem.Checked ? "1" : "0") + "," + (this.helpButton.Checked ? "1" : "0"));
						}
						else
						{
							// Active Desinger Header size
							string sizeAsText = (string)hklm.CurrentKey.GetValue(this.windowName, string.Empty);
							// While closed, the last opened bounds are read back from the record
							// and written again with the Closed state and the current flags, so
							// reopening restores the earlier height. If the record has fewer than
							// five fields, nothing is written. With no record, zeros are written,
							// and RestoreSize later turns a zero height into half the designer
							// height.
							if (sizeAsText != string.Empty)
							{
								string[] sizeAsArr = sizeAsText.Split(new char[] { ',' });
								if (sizeAsArr.Length >= 5)
								{
									left = Convert.ToInt32(sizeAsArr[2].Trim());
									top = Convert.ToInt32(sizeAsArr[3].Trim());
									width = Convert.ToInt32(sizeAsArr[0].Trim());
									height = Convert.ToInt32(sizeAsArr[1].Trim());
									hklm.CurrentKey.SetValue(this.windowName, width.ToString() + "," + height.ToString() + "," + left.ToString() + "," + top.ToString() + "," + ((int)DesignerPaneManager.DPState.Closed).ToString() + "," + (this.showLargeIconsMenuItem.Checked ? "1" : "0") + "," + (this.helpButton.Checked ? "1" : "0"));
								}
							}
							else
							{
								// First Design Time
								hklm.CurrentKey.SetValue(this.windowName, "0,0,0,0," + ((int)DesignerPaneManager.DPState.Closed).ToString() + "," + (this.showLargeIconsMenuItem.Checked ? "1" : "0") + "," + (this.helpButton.Checked ? "1" : "0"));
							}
						}
					}
				}
			}
		}

		protected override void WndProc(ref Message m)
		{
			// Each message handled here returns without calling base.WndProc. This one forces an
			// expanded restore and saves it.
			if (m.Msg == 1134)
			{
				this.RestoreSize(true);
				this.SaveSize();
				return;
			}

			// Collapses the pane to its header, or to the help panel alone when the pane is
			// disabled, and saves.
			if (m.Msg == 1124)
			{
				if (this.bottomDesignerEnabled)
					this.UpdateBottomDesignerSize(this.bottomPaneManager.HeaderPanel.Height);
				else
					this.UpdateBottomDesignerSize(0);
				this.SaveSize();
				return;
			}

			if (m.Msg == 1164)
			{
				return;
			}

			// Restores from the stored record, including its open or closed state.
			if (m.Msg == 1144)
			{
				RestoreSize(false);
				return;
			}

			// RefreshActiveDesigner
			if (m.Msg == 1154)
			{
				this.visualDesigner.RefreshActiveDesigner();
				return;
			}

			// Close Designer
			if (m.Msg == 1174)
			{
				this.visualDesigner.CloseDesigner(true, true);
				return;
			}

			if (m.Msg == 1194)
				return;

			base.WndProc(ref m);
		}

		private void showLargeIconsMenuItem_Click(object sender, System.EventArgs e)
		{
			// Flips the icon size and saves it, so the restore reads it from the sixth field.
			this.ChangeIconsSize(!this.showLargeIconsMenuItem.Checked);
			this.SaveSize();
		}

		/// <summary>
		/// ImageScalingSize is set to the chosen list's image size, so 32-pixel images are not
		/// scaled down to the default size.
		/// </summary>
		private void ChangeIconsSize(bool large)
		{
			this.showLargeIconsMenuItem.Checked = large;
			if (showLargeIconsMenuItem.Checked)
			{
				this.mainToolBar.ImageScalingSize = new System.Drawing.Size(activeImageListLarge.ImageSize.Width, activeImageListLarge.ImageSize.Height);
				mainToolBar.ImageList = activeImageListLarge;
			}
			else
			{
				this.mainToolBar.ImageScalingSize = new System.Drawing.Size(activeImageListSmall.ImageSize.Width, activeImageListSmall.ImageSize.Height);
				mainToolBar.ImageList = activeImageListSmall;
			}
		}

		private void ExecuteCommand(uint commandId)
		{
			if (this.rootDesigner != null)
			{
				MethodInfo mi = this.rootDesigner.GetType().GetMethod("VerbCommandExecute");
				if (mi != null)
				{
					if (this.visualDesigner != null && this.designerHost != null)
						this.visualDesigner.SelectComponent(this.designerHost.RootComponent);
					mi.Invoke(this.rootDesigner, new object[] { commandId });
				}
			}
		}

		/// <summary>
		/// Calls "CreateEventsByClassName" on the root designer by reflection, passing the class
		/// name and the designer host. It does nothing if either is null or the method isn't found.
		/// </summary>
		private void AddEventsComponent(string className)
		{
			if (this.rootDesigner != null && this.designerHost != null)
			{
				MethodInfo mi = this.rootDesigner.GetType().GetMethod("CreateEventsByClassName");
				if (mi != null)
				{
					if (this.visualDesigner != null && this.designerHost != null)
						this.visualDesigner.SelectComponent(this.designerHost.RootComponent);
					mi.Invoke(this.rootDesigner, new object[] { className, this.designerHost });
				}
			}
		}

		/// <summary>
		/// The pane fills BottomLayout. Sending BottomLayout to the back of the z-order makes it
		/// dock first, so it takes the bottom edge below BottomUISplitter. This must be called
		/// before any resize that reads bottomPaneManager while the pane is enabled.
		/// </summary>
		public void AddBottomInplaceManager(DesignerPaneManager paneManager)
		{
			this.bottomPaneManager = paneManager;
			this.BottomLayout.Controls.Add(this.bottomPaneManager);
			this.bottomPaneManager.BringToFront();

			this.bottomPaneManager.SetParentContainer(this);
			this.bottomPaneManager.Dock = DockStyle.Fill;
			this.BottomLayout.SendToBack();
		}

		/// <summary>
		/// Reports true only when a pane manager has been added and the pane is enabled. The setter
		/// changes the flag even when no manager has been added yet.
		/// </summary>
		public bool BottomDesignerVisibility
		{
			get
			{
				return (this.bottomPaneManager != null) && (this.bottomDesignerEnabled);
			}
			set
			{
				this.bottomDesignerEnabled = value;
				if (this.bottomPaneManager != null)
					this.bottomPaneManager.Visible = value;
				this.BottomUISplitter.Visible = value;
			}
		}

		/// <summary>
		/// Shows or hides the toolbar and splitter1 together. RefreshClientSize and the MinExtra
		/// calculations read the stored flag.
		/// </summary>
		public bool TopPanelVisibility
		{
			get
			{
				return this.topPanelEnabled;
			}
			set
			{
				this.topPanelEnabled = value;
				this.mainToolBar.Visible = value;
				this.splitter1.Visible = value;
			}
		}

		/// <summary>
		/// The new height is the help panel height if the panel is visible, plus the given size if
		/// the pane is enabled. Example: help 60 and pane 150 give 210; with the pane disabled, 60.
		/// </summary>
		public void UpdateBottomDesignerSize(int inplaceDesignerSize)
		{
			int totalSize = 0;
			if (this.BottomLayout.HelpPanel.Visible)
				totalSize += this.BottomLayout.HelpPanel.Height;

			if (this.bottomDesignerEnabled)
				totalSize += inplaceDesignerSize;

			this.BottomLayout.Size = new Size(this.BottomLayout.Width, totalSize);
		}

		private void mainToolBar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// The help button is handled by helpButton_CheckedChanged. Each other button sends a
			// fixed command name to the root designer, and clicks that match no button are
			// ignored.
			if (e.ClickedItem.Equals(this.helpButton))
				return;

			if (e.ClickedItem.Equals(this.mainMenuButton))
				this.ExecuteCommand("ADXIEMainMenu");
			else if (e.ClickedItem.Equals(this.shortcutButton))
				this.ExecuteCommand("ADXIEKeyboardShortcut");
			else if (e.ClickedItem.Equals(this.advbarButton))
				this.ExecuteCommand("ADXIEAdvancedBarsManager");
			else if (e.ClickedItem.Equals(this.eventsButton))
				this.ExecuteCommand("ADXIEHTMLDocEvents");
			else if (e.ClickedItem.Equals(this.editBarsButton))
				this.ExecuteCommand("EditBars");
			else if (e.ClickedItem.Equals(this.editCommandsButton))
				this.ExecuteCommand("EditCommands");
			else if (e.ClickedItem.Equals(this.editCTXButton))
				this.ExecuteCommand("EditCTXMenu");
			else if (e.ClickedItem.Equals(this.editToolbarsButton))
				this.ExecuteCommand("EditToolbars");
		}

		/// <summary>
		/// Calls "VerbCommandExecute" on the root designer by reflection, after selecting the root
		/// component.
		/// </summary>
		private void ExecuteCommand(string commandName)
		{
			if (this.rootDesigner != null)
			{
				MethodInfo mi = this.rootDesigner.GetType().GetMethod("VerbCommandExecute");
				if (mi != null)
				{	
					if (this.visualDesigner != null && this.designerHost != null)
						this.visualDesigner.SelectComponent(this.designerHost.RootComponent);
					mi.Invoke(this.rootDesigner, new object[] { commandName });
				}
			}
		}

		private void helpButton_CheckedChanged(object sender, EventArgs e)
		{
			// Order matters because UpdateBottomDesignerSize adds the help height only while the
			// panel is visible. With the pane enabled, the height is computed before the panel is
			// shown, so it is passed in directly. Without the pane, the panel is shown first so
			// that passing 0 still counts it. When hiding, the panel is hidden first, leaving only
			// the pane height.
			int bottomPanelExpandHeight = 0;
			if (this.bottomDesignerEnabled)
				bottomPanelExpandHeight = this.bottomPaneManager.Height;

			if (helpButton.Checked)
			{
                this.BottomUISplitter.MinSize = this.MinBottomDesignerHeight + this.BottomLayout.HelpPanel.Height;
				if (this.bottomDesignerEnabled)
				{
					// Expanded Panel
					this.UpdateBottomDesignerSize(bottomPanelExpandHeight + this.BottomLayout.HelpPanel.Height);
					this.BottomLayout.HelpPanel.Visible = helpButton.Checked;
				}
				else
				{
					// Header
					this.BottomLayout.HelpPanel.Visible = helpButton.Checked;
					this.UpdateBottomDesignerSize(0);
				}
			}
			else
			{
                this.BottomUISplitter.MinSize = this.MinBottomDesignerHeight;
				//Hide
				this.BottomLayout.HelpPanel.Visible = helpButton.Checked;
				this.UpdateBottomDesignerSize(bottomPanelExpandHeight);
			}
			this.RefreshClientSize();
			this.SaveSize();
		}

		private void HelpToolStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// The close button clears helpButton, which runs helpButton_CheckedChanged. Any other
			// item with an int Tag is a verb link from Load, and its index is passed to
			// ExecuteVerb.
			if (e.ClickedItem.Equals(this.BottomLayout.HelpCloseButton))
				this.helpButton.Checked = false;
			else if ((e.ClickedItem.Tag is int) && (this.rootDesigner is IHelpPanel))
				(this.rootDesigner as IHelpPanel).ExecuteVerb((int)e.ClickedItem.Tag);
		}
	}
}
