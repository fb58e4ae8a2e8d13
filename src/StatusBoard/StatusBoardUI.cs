/*
 * Hosts the main window: a tab per status server and per client connection, a log list below the
 * tabs, and a tray icon. Tabs are built at load from the server files in the startup folder and
 * from the client list in ClientInfoSet, and later from the File menu; each tab's Tag holds its
 * control. The static run flag and instance are shared by all code here: the flag decides whether
 * the close button hides the window or lets it close and whether log lines are still taken.
 * UpdateState uses the instance to set the tray icon from the tabs. Exit runs ShutdownThread under
 * a wait dialog, saves the window settings, then closes.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

using Support.IO;

using StatusBoard.Properties;

namespace StatusBoard
{
  public class StatusBoardUI : Form, Support.IO.LoggerI
  {
    /// <summary>
    /// Used with Invoke to move ClearLog and UpdateState onto the UI thread.
    /// </summary>
    private delegate void NoParameterDelegate();
    private delegate void stringArrayParameterDelegate(string[] arrayLines);
    /// <summary>
    /// Set to false only in ExitStatusBoard; from then on FormClosing lets the form close, and
    /// AddLogLines drops new lines.
    /// </summary>
    private static bool   s_bRun = true;
    /// <summary>
    /// Set at the end of the constructor; UpdateState reads it, so calling UpdateState before a
    /// form exists throws NullReferenceException.
    /// </summary>
    private static StatusBoardUI s_zInstance = null;

    private IContainer components;
    private MenuStrip menuStrip;
    private TabControl tabControl;
    private ToolStripMenuItem fileToolStripMenuItem;
    private ToolStripMenuItem newToolStripMenuItem;
    private ToolStripMenuItem connectToolStripMenuItem;
    private ToolStripMenuItem exitToolStripMenuItem;
    private ToolStripMenuItem editToolStripMenuItem;
    private ToolStripMenuItem preferencesToolStripMenuItem;
    private SplitContainer splitContainer;
    private ListBox listBoxLogger;
    private NotifyIcon notifyIcon;
    private ContextMenuStrip contextMenuStripNotify;
    private ToolStripMenuItem restoreEditorContextMenuItem;
    private ToolStripMenuItem exitContextMenuItem;
    private ToolStripSeparator toolStripMenuItem1;
    private ContextMenuStrip contextMenuStripLogger;
    private ToolStripMenuItem copySelectedToClipboardToolStripMenuItem;
    private ToolStripMenuItem copyAllToClipboardToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem3;
    private ToolStripMenuItem clearToolStripMenuItem;
    private ToolStripMenuItem helpToolStripMenuItem;
    private ToolStripMenuItem manualToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem4;
    private ToolStripMenuItem aboutToolStripMenuItem;

    /// <summary>
    /// Width of one "X" in the log font, measured in Load; until then it is zero, so lines logged
    /// earlier do not widen the horizontal extent.
    /// </summary>
    private float m_fCharWidth;
    /// <summary>
    /// Last window state other than Minimized, kept by the Resize handler; it starts as Normal, the
    /// enum's zero value.
    /// </summary>
    private FormWindowState m_ePrevWindowState;

    /// <summary>
    /// Holds the saved window settings; they are read in Load and written in ShutdownThread, both
    /// under the form's Name.
    /// </summary>
    private IniManager m_zIniManager = new IniManager("StatusBoard", false, true, false);

    public StatusBoardUI()
    {
      InitializeComponent();

      // Makes this form the logger's output, so AddLogLines and ClearLog may be called from any
      // thread.
      Logger.InitLogger(this, false); 

      // app icon
      Icon = Resources.Status_Normal;
      // The tray icon starts as normal; UpdateState swaps it later.
      notifyIcon.Icon = Resources.Status_Normal;
      // version
      Text += " " + Application.ProductVersion;
      // InitializeComponent has already set both texts, so the version is appended to them.
      notifyIcon.Text += " " + Application.ProductVersion;

      s_zInstance = this;
    }

    public static bool ShuttingDown { get { return !s_bRun; } }

    #region designer
    protected override void Dispose(bool disposing)
    {
      if(disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      components = new Container();
      menuStrip = new MenuStrip();
      fileToolStripMenuItem = new ToolStripMenuItem();
      newToolStripMenuItem = new ToolStripMenuItem();
      connectToolStripMenuItem = new ToolStripMenuItem();
      exitToolStripMenuItem = new ToolStripMenuItem();
      editToolStripMenuItem = new ToolStripMenuItem();
      preferencesToolStripMenuItem = new ToolStripMenuItem();
      helpToolStripMenuItem = new ToolStripMenuItem();
      manualToolStripMenuItem = new ToolStripMenuItem();
      toolStripMenuItem4 = new ToolStripSeparator();
      aboutToolStripMenuItem = new ToolStripMenuItem();
      tabControl = new TabControl();
      splitContainer = new SplitContainer();
      listBoxLogger = new ListBox();
      contextMenuStripLogger = new ContextMenuStrip(components);
      copySelectedToClipboardToolStripMenuItem = new ToolStripMenuItem();
      copyAllToClipboardToolStripMenuItem = new ToolStripMenuItem();
      toolStripMenuItem3 = new ToolStripSeparator();
      clearToolStripMenuItem = new ToolStripMenuItem();
      notifyIcon = new NotifyIcon(components);
      contextMenuStripNotify = new ContextMenuStrip(components);
      restoreEditorContextMenuItem = new ToolStripMenuItem();
      toolStripMenuItem1 = new ToolStripSeparator();
      exitContextMenuItem = new ToolStripMenuItem();
      menuStrip.SuspendLayout();
      splitContainer.Panel1.SuspendLayout();
      splitContainer.Panel2.SuspendLayout();
      splitContainer.SuspendLayout();
      contextMenuStripLogger.SuspendLayout();
      contextMenuStripNotify.SuspendLayout();
      SuspendLayout();
      // menuStrip
      menuStrip.Items.AddRange(new ToolStripItem[] {
        fileToolStripMenuItem,
        editToolStripMenuItem,
        helpToolStripMenuItem });
      menuStrip.Location = new Point(0, 0);
      menuStrip.Name = "menuStrip";
      menuStrip.RenderMode = ToolStripRenderMode.System;
      menuStrip.Size = new Size(731, 24);
      menuStrip.TabIndex = 0;
      menuStrip.Text = "menuStrip";
      // fileToolStripMenuItem
      fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
        newToolStripMenuItem,
        connectToolStripMenuItem,
        exitToolStripMenuItem });
      fileToolStripMenuItem.Name = "fileToolStripMenuItem";
      fileToolStripMenuItem.Size = new Size(35, 20);
      fileToolStripMenuItem.Text = "&File";
      // newToolStripMenuItem
      newToolStripMenuItem.Name = "newToolStripMenuItem";
      newToolStripMenuItem.Size = new Size(126, 22);
      newToolStripMenuItem.Text = "&New...";
      newToolStripMenuItem.Click += newToolStripMenuItem_Click;
      // connectToolStripMenuItem
      connectToolStripMenuItem.Name = "connectToolStripMenuItem";
      connectToolStripMenuItem.Size = new Size(126, 22);
      connectToolStripMenuItem.Text = "&Connect...";
      connectToolStripMenuItem.Click += connectToolStripMenuItem_Click;
      // exitToolStripMenuItem
      exitToolStripMenuItem.Name = "exitToolStripMenuItem";
      exitToolStripMenuItem.Size = new Size(126, 22);
      exitToolStripMenuItem.Text = "E&xit";
      exitToolStripMenuItem.Click += exitToolStripMenuItem_Click;
      // editToolStripMenuItem
      editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
        preferencesToolStripMenuItem });
      editToolStripMenuItem.Name = "editToolStripMenuItem";
      editToolStripMenuItem.Size = new Size(37, 20);
      editToolStripMenuItem.Text = "&Edit";
      // preferencesToolStripMenuItem
      preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
      preferencesToolStripMenuItem.ShortcutKeys = Keys.F2;
      preferencesToolStripMenuItem.Size = new Size(163, 22);
      preferencesToolStripMenuItem.Text = "&Preferences...";
      preferencesToolStripMenuItem.Click += preferencesToolStripMenuItem_Click;
      // helpToolStripMenuItem
      helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
        manualToolStripMenuItem,
        toolStripMenuItem4,
        aboutToolStripMenuItem });
      helpToolStripMenuItem.Name = "helpToolStripMenuItem";
      helpToolStripMenuItem.Size = new Size(40, 20);
      helpToolStripMenuItem.Text = "Help";
      // manualToolStripMenuItem
      manualToolStripMenuItem.Name = "manualToolStripMenuItem";
      manualToolStripMenuItem.ShortcutKeys = Keys.F1;
      manualToolStripMenuItem.Size = new Size(152, 22);
      manualToolStripMenuItem.Text = "&Manual";
      manualToolStripMenuItem.Click += manualToolStripMenuItem_Click;
      // toolStripMenuItem4
      toolStripMenuItem4.Name = "toolStripMenuItem4";
      toolStripMenuItem4.Size = new Size(149, 6);
      // aboutToolStripMenuItem
      aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
      aboutToolStripMenuItem.Size = new Size(152, 22);
      aboutToolStripMenuItem.Text = "&About";
      aboutToolStripMenuItem.Click += aboutToolStripMenuItem_Click;
      // tabControl
      tabControl.Dock = DockStyle.Fill;
      tabControl.Location = new Point(0, 0);
      tabControl.Name = "tabControl";
      tabControl.SelectedIndex = 0;
      tabControl.Size = new Size(731, 400);
      tabControl.TabIndex = 1;
      // splitContainer
      splitContainer.Dock = DockStyle.Fill;
      splitContainer.Location = new Point(0, 24);
      splitContainer.Name = "splitContainer";
      splitContainer.Orientation = Orientation.Horizontal;
      splitContainer.Panel1.Controls.Add(tabControl);
      splitContainer.Panel2.Controls.Add(listBoxLogger);
      splitContainer.Size = new Size(731, 504);
      splitContainer.SplitterDistance = 400;
      splitContainer.TabIndex = 2;
      // listBoxLogger
      listBoxLogger.ContextMenuStrip = contextMenuStripLogger;
      listBoxLogger.Dock = DockStyle.Fill;
      listBoxLogger.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      listBoxLogger.FormattingEnabled = true;
      listBoxLogger.HorizontalScrollbar = true;
      listBoxLogger.IntegralHeight = false;
      listBoxLogger.ItemHeight = 14;
      listBoxLogger.Location = new Point(0, 0);
      listBoxLogger.Name = "listBoxLogger";
      listBoxLogger.ScrollAlwaysVisible = true;
      listBoxLogger.SelectionMode = SelectionMode.MultiSimple;
      listBoxLogger.Size = new Size(731, 100);
      listBoxLogger.TabIndex = 0;
      // contextMenuStripLogger
      contextMenuStripLogger.Items.AddRange(new ToolStripItem[] {
        copySelectedToClipboardToolStripMenuItem,
        copyAllToClipboardToolStripMenuItem,
        toolStripMenuItem3,
        clearToolStripMenuItem });
      contextMenuStripLogger.Name = "contextMenuStripLogger";
      contextMenuStripLogger.RenderMode = ToolStripRenderMode.System;
      contextMenuStripLogger.Size = new Size(207, 76);
      // copySelectedToClipboardToolStripMenuItem
      copySelectedToClipboardToolStripMenuItem.Name = "copySelectedToClipboardToolStripMenuItem";
      copySelectedToClipboardToolStripMenuItem.Size = new Size(206, 22);
      copySelectedToClipboardToolStripMenuItem.Text = "Copy Selected To Clipboard";
      copySelectedToClipboardToolStripMenuItem.Click += copySelectedToClipboardToolStripMenuItem_Click;
      // copyAllToClipboardToolStripMenuItem
      copyAllToClipboardToolStripMenuItem.Name = "copyAllToClipboardToolStripMenuItem";
      copyAllToClipboardToolStripMenuItem.Size = new Size(206, 22);
      copyAllToClipboardToolStripMenuItem.Text = "Copy All To Clipboard";
      copyAllToClipboardToolStripMenuItem.Click += copyAllToClipboardToolStripMenuItem_Click;
      // toolStripMenuItem3
      toolStripMenuItem3.Name = "toolStripMenuItem3";
      toolStripMenuItem3.Size = new Size(203, 6);
      // clearToolStripMenuItem
      clearToolStripMenuItem.Name = "clearToolStripMenuItem";
      clearToolStripMenuItem.Size = new Size(206, 22);
      clearToolStripMenuItem.Text = "Clear";
      clearToolStripMenuItem.Click += clearToolStripMenuItem_Click;
      // notifyIcon
      notifyIcon.ContextMenuStrip = contextMenuStripNotify;
      notifyIcon.Text = "Status Board";
      notifyIcon.Visible = true;
      notifyIcon.DoubleClick += restoreEditorContextMenuItem_Click;
      // contextMenuStripNotify
      contextMenuStripNotify.Items.AddRange(new ToolStripItem[] {
        restoreEditorContextMenuItem,
        toolStripMenuItem1,
        exitContextMenuItem });
      contextMenuStripNotify.Name = "contextMenuStripNotify";
      contextMenuStripNotify.RenderMode = ToolStripRenderMode.System;
      contextMenuStripNotify.Size = new Size(144, 54);
      // restoreEditorContextMenuItem
      restoreEditorContextMenuItem.Name = "restoreEditorContextMenuItem";
      restoreEditorContextMenuItem.Size = new Size(143, 22);
      restoreEditorContextMenuItem.Text = "Restore Editor";
      restoreEditorContextMenuItem.Click += restoreEditorContextMenuItem_Click;
      // toolStripMenuItem1
      toolStripMenuItem1.Name = "toolStripMenuItem1";
      toolStripMenuItem1.Size = new Size(140, 6);
      // exitContextMenuItem
      exitContextMenuItem.Name = "exitContextMenuItem";
      exitContextMenuItem.Size = new Size(143, 22);
      exitContextMenuItem.Text = "Exit";
      exitContextMenuItem.Click += exitToolStripMenuItem_Click;
      // StatusBoardUI
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(731, 528);
      Controls.Add(splitContainer);
      Controls.Add(menuStrip);
      MainMenuStrip = menuStrip;
      Name = "StatusBoardUI";
      Text = "Status Board";
      Load += StatusBoardUI_Load;
      FormClosing += StatusBoardUI_FormClosing;
      Resize += StatusBoardUI_Resize;
      menuStrip.ResumeLayout(false);
      menuStrip.PerformLayout();
      splitContainer.Panel1.ResumeLayout(false);
      splitContainer.Panel2.ResumeLayout(false);
      splitContainer.ResumeLayout(false);
      contextMenuStripLogger.ResumeLayout(false);
      contextMenuStripNotify.ResumeLayout(false);
      ResumeLayout(false);
      PerformLayout();
    }
    #endregion

    #region ui events
    private void StatusBoardUI_Load(object sender, EventArgs e)
    {
      // Measured on the form's Graphics with the log list's font; the list uses fixed-width
      // Courier New, so one character's width fits every line.
      using(Graphics zGraphics = CreateGraphics())
      {
        m_fCharWidth = zGraphics.MeasureString("X", listBoxLogger.Font).Width;
      }

      // Restores the size and position saved by ShutdownThread.
      IniManager.RestoreState(this, m_zIniManager.GetValue(Name));

      // Only writes a log line; loading goes on either way.
      if(StatusSocket.EncryptionDisabled)
      {
        Logger.AddLogLine("OMG ENCRYPTION IS DISABLED!");
      }

      ServerStatusFieldSet zSVR;

      // servers
      foreach(string sFile in Directory.GetFiles(Application.StartupPath, "*.server.xml"))
      {
        // Each server tab is inserted at index 0, so server tabs end up before the client tabs
        // added after them, in reverse order of the files found.
        zSVR = ServerStatusFieldSet.Deserialize(sFile);
        // Passes false for the client, so loading a server never adds a new entry to
        // ClientInfoSet.
        CreateServerTabPage(zSVR, sFile, zSVR.AutoStart, false);
      }

      // client
      foreach(ClientInfo zInfo in ClientInfoSet.Instance.ClientInfos)
      {
        CreateClientTabPage(zInfo);
      }
    }

    private void StatusBoardUI_Resize(object sender, EventArgs e)
    {
      // Minimized is skipped so that restoring or exiting can return to the size the window had
      // before.
      if(WindowState != FormWindowState.Minimized)
      {
        m_ePrevWindowState = WindowState;
      }
    }

    private void StatusBoardUI_FormClosing(object sender, FormClosingEventArgs e)
    {
      CloseReason eReason = e.CloseReason;

      // At system shutdown or when Task Manager ends the app, the full exit runs at once.
      if((eReason == CloseReason.WindowsShutDown) ||
         (eReason == CloseReason.TaskManagerClosing))
      {
        ExitStatusBoard();
      }
      else
      {
        // Once ExitStatusBoard has cleared the run flag, its Close call gets through here without
        // being cancelled.
        if(s_bRun)
        {
          // not shuttinn down yet, it's just the X on the form
          e.Cancel = true;
          Visible = false;
        }
      }
    }
    #endregion

    /// <summary>
    /// Creates the server control for the settings and file name given and puts it in a new first
    /// tab, starting it if bAutoStart is set. If bStartClient is set, it also adds a localhost
    /// client on the same port to ClientInfoSet and opens a tab for it.
    /// </summary>
    private void CreateServerTabPage(ServerStatusFieldSet zServerInfo, string sFile, bool bAutoStart, bool bStartClient)
    {
      TabPage zPage = new TabPage();
      StatusServerControl zSvrCtl = new StatusServerControl(zServerInfo, sFile);
      zSvrCtl.Dock = DockStyle.Fill;
      zPage.Controls.Add(zSvrCtl);
      tabControl.TabPages.Insert(0, zPage);
      // The Tag is how ShutdownThread and UpdateState find the control behind each tab.
      zPage.Tag = zSvrCtl;
      // Set after the control is inside the page and the page is in the tab control.
      zSvrCtl.RefreshTabPageTitle();

      if(bAutoStart)
      {
        zSvrCtl.StartServer();
      }

      // create client as well
      if(bStartClient)
      {
        ClientInfo zInfo = new ClientInfo(StatusSocket.STR_LOCALHOST, zServerInfo.Port);
        ClientInfoSet.Instance.AddClientInfo(zInfo);
        CreateClientTabPage(zInfo);
      }
    }

    /// <summary>
    /// Opens a client tab at the end of the tab control and selects it, without adding the info to
    /// ClientInfoSet; callers that create a new connection add it first.
    /// </summary>
    private void CreateClientTabPage(ClientInfo zInfo)
    {
      TabPage zPage = new TabPage();
      StatusClientControl zClientCtrl = new StatusClientControl(zInfo);
      zClientCtrl.Dock = DockStyle.Fill;
      zPage.Controls.Add(zClientCtrl);
      zPage.Tag = zClientCtrl;
      // insert at the end
      tabControl.TabPages.Add(zPage);
      // after added to the tabcontrol, tabpage select
      tabControl.SelectedTab = zPage;
      // refresh the title
      zClientCtrl.SetTabTitle(null);
    }

    #region menu item handlers
    private void preferencesToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var popup = new Support.UI.QueryPanelDialog("Preferences", 350, 230, false);
      popup.SetIcon(Resources.Status_Normal);
      // Allowed ranges are 5 to 60 for the timeout and 1 to 20 for the chat limit; each key string
      // must match the one used when reading the value back.
      popup.AddNumericBox("Popup Timeout:", ClientInfoSet.Instance.PopupTimeout, 5, 60, "POPUP_TIMEOUT");
      popup.AddNumericBox("Number of Chat Messages in Popup:", ClientInfoSet.Instance.PopupChatMessageLimit, 1, 20, "POPUP_CHAT_LIMIT");
      popup.AddCheckBox("Show Updated as Time Since:", ClientInfoSet.Instance.ShowUpdatedAsTimeSince, "SHOW_UPDATED_AS_TIME_SINCE");
      DialogResult eResult = popup.ShowDialog(this);
      if(DialogResult.OK == eResult)
      {
        ClientInfoSet.Instance.PopupChatMessageLimit = (int)popup.GetDecimal("POPUP_CHAT_LIMIT");
        ClientInfoSet.Instance.PopupTimeout = (int)popup.GetDecimal("POPUP_TIMEOUT");
        ClientInfoSet.Instance.ShowUpdatedAsTimeSince = popup.GetBool("SHOW_UPDATED_AS_TIME_SINCE");
        // Values change only on OK; Persist then saves them.
        ClientInfoSet.Persist();
      }
    }

    private void newToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Support.UI.QueryPanelDialog zPopup = new Support.UI.QueryPanelDialog("Create New Server", 450, 180, false);
      zPopup.SetIcon(Resources.Status_Normal);
      zPopup.AddTextBox("Name", "New StatusBoard", false, "NAME");
      zPopup.AddTextBox("Connection Password", string.Empty, false, "PASS_CONNECT");
      zPopup.AddTextBox("Edit Password", string.Empty, false, "PASS_EDIT");
      // Port starts at 1067 and the numeric box limits it to 1 to 65535.
      zPopup.AddNumericBox("Port", 1067, 1, 65535, "PORT");
      zPopup.AddCheckBox("Enable Chat", false, "CHK_CHAT");
      zPopup.AddCheckBox("Auto Start", true, "CHK_AUTO_START");
      zPopup.AddCheckBox("Connect Client Automatically", true, "CHK_START_CLIENT");

      DialogResult eResult = zPopup.ShowDialog(this);
      if(DialogResult.OK == eResult)
      {
        // The Auto Start choice goes into the saved settings and is also passed on below to decide
        // whether the server starts now.
        ServerStatusFieldSet zStatusFields = new ServerStatusFieldSet((int)zPopup.GetDecimal("PORT"),
                                                                       zPopup.GetString("NAME"),
                                                                       zPopup.GetString("PASS_CONNECT"),
                                                                       zPopup.GetString("PASS_EDIT"),
                                                                       zPopup.GetBool("CHK_CHAT"),
                                                                       zPopup.GetBool("CHK_AUTO_START"));

        // The file name is the current time as 12-hour hour, minute and second, then month, day
        // and four-digit year, with no AM/PM mark. The ".server.xml" suffix matches the pattern
        // Load searches for.
        CreateServerTabPage(zStatusFields, DateTime.Now.ToString("hhmmssMMddyyyy") + ".server.xml", zPopup.GetBool("CHK_AUTO_START"), zPopup.GetBool("CHK_START_CLIENT"));
      }
    }

    private void connectToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Support.UI.QueryPanelDialog zPopup = new Support.UI.QueryPanelDialog("New Connection", 450, 150, false);
      zPopup.SetIcon(Resources.Status_Normal);
      zPopup.AddTextBox("IP Address or Domain Name", StatusSocket.STR_LOCALHOST, false, "IP");
      zPopup.AddNumericBox("Port", 1067, 1, 65535, "PORT");

      DialogResult eResult = zPopup.ShowDialog(this);
      if(DialogResult.OK == eResult)
      {
        // The host text is passed on as typed.
        ClientInfo zInfo = new ClientInfo(zPopup.GetString("IP"),
                                          (int)zPopup.GetDecimal("PORT"));
        ClientInfoSet.Instance.AddClientInfo(zInfo);
        CreateClientTabPage(zInfo);
      }
    }

    private void manualToolStripMenuItem_Click(object sender, EventArgs e)
    {
      string sFilename = Path.Combine(Application.StartupPath, "StatusBoard.pdf");
      if(File.Exists(sFilename))
      {
        // Mono's shell opens no documents, so there the desktop's opener is asked.
        if(Environment.OSVersion.Platform == PlatformID.Unix)
        {
          // The path is quoted so that a path with spaces reaches xdg-open as one argument.
          System.Diagnostics.Process.Start("xdg-open", "\"" + sFilename + "\"");
        }
        else
        {
          // Process.Start with a document path opens it through the shell's file association.
          System.Diagnostics.Process.Start(sFilename);
        }
      }
      else
      {
        MessageBox.Show(this,
                        "File not found!" + Environment.NewLine + sFilename,
                        "Manual Missing",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
      }
    }

    private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
    {
      MessageBox.Show(this,
                      "Status Board (Alpha)" + Environment.NewLine +
                      Environment.NewLine +
                      Application.ProductVersion + Environment.NewLine +
                      Environment.NewLine +
                      "©2011 QUATELIN Software",
                      "About",
                      MessageBoxButtons.OK,
                      MessageBoxIcon.Information);
    }

    private void exitToolStripMenuItem_Click(object sender, EventArgs e)
    {
      ExitStatusBoard();
    }
  
    private void restoreEditorContextMenuItem_Click(object sender, EventArgs e)
    {
      // Shows the hidden window again, either from the tray menu or by double-clicking the tray
      // icon.
      Visible = true;
      WindowState = m_ePrevWindowState;
      Support.UI.Win32.ShowTopmost(Handle);
    }

    private void ExitStatusBoard()
    {
      // Cleared first, so that the Close at the end is not cancelled by FormClosing and later log
      // lines are dropped.
      s_bRun = false;

      // A minimized window is put back in its last remembered state before the wait dialog is
      // shown over it.
      if(WindowState == FormWindowState.Minimized)
      {
        WindowState = m_ePrevWindowState;
      }

      Support.UI.WaitDialog zWaitDialog = new Support.UI.WaitDialog(1, ShutdownThread, "Shutting down...", new string[] { "Servers / Clients" }, 450)
      {
        CancelButtonVisibile = false
      };

      zWaitDialog.SetStatusText("Shutting down threads...");
      zWaitDialog.Text = "Status Board Shutdown";
      // Sets the progress range to the tab count, because ShutdownThread steps the progress once
      // per tab.
      zWaitDialog.ProgressReset(0, 0, tabControl.TabPages.Count, 0);
      // Blocks until ShutdownThread calls CloseWaitDialog.
      zWaitDialog.ShowDialog(this);

      Close();
    }

    /// <summary>
    /// Runs under the wait dialog: disconnects every client tab, shuts down every server tab, saves
    /// the window settings and then closes the dialog.
    /// </summary>
    private void ShutdownThread()
    {
      Support.UI.WaitDialog zDialog = Support.UI.WaitDialog.Instance();

      foreach(TabPage zPage in tabControl.TabPages)
      {
        // Tabs whose Tag is neither control are skipped but still count as a progress step.
        if(zPage.Tag is StatusClientControl)
        {
          ((StatusClientControl)zPage.Tag).Disconnect();
        }
        else if(zPage.Tag is StatusServerControl)
        {
          ((StatusServerControl)zPage.Tag).ShutdownServer();
        }

        zDialog.ProgressStep(0);
      }

      // Saved after the tabs are stopped, while the form is not yet closed.
      m_zIniManager.SetValue(Name, IniManager.GetFormSettings(this));

      zDialog.CloseWaitDialog();
    }
    #endregion

    #region logging
    public void AddLogLines(string[] arrayLines)
    {
      // After exit has started, lines are dropped without touching the list.
      if(!s_bRun)
      {
        return;
      }

      if(listBoxLogger.InvokeRequired)
      {
        stringArrayParameterDelegate zDel = AddLogLines;
        // Invoke waits for the UI thread, so the caller returns only after the lines are in the
        // list.
        Invoke(zDel, new object[] { arrayLines });
      }
      else
      {
        // BeginUpdate and EndUpdate redraw the list once for the whole batch rather than once per
        // line.
        listBoxLogger.BeginUpdate();

        // add the lines
        string sTimePrefix = DateTime.Now.ToString("HH:mm:ss.ff") + "::";
        foreach(string sLine in arrayLines)
        {
          listBoxLogger.Items.Add(sTimePrefix + sLine);
        }

        // Scrolls so the newest line is at the top of the view.
        listBoxLogger.TopIndex = listBoxLogger.Items.Count - 1;

        // update the hor scroll
        int iPixelWidth;
        // The listbox has no automatic horizontal extent, so it is widened from the fixed-width
        // font's character width. For example, 100 characters at 7 pixels each make an extent of
        // 700 pixels. The extent only grows and is not reduced by ClearLog. The length is that of
        // the line as added, with its timestamp prefix.
        foreach(string sLine in arrayLines)
        {
          iPixelWidth = (int)(m_fCharWidth * (sTimePrefix + sLine).Length);
          if(iPixelWidth > listBoxLogger.HorizontalExtent)
          {
            listBoxLogger.HorizontalExtent = iPixelWidth;
          }
        }

        listBoxLogger.EndUpdate();
      }
    }

    public void ClearLog()
    {
      // Unlike AddLogLines, this still runs after shutdown has begun.
      if(listBoxLogger.InvokeRequired)
      {
        NoParameterDelegate zDel = ClearLog;
        Invoke(zDel);
      }
      else
      {
        listBoxLogger.Items.Clear();
      }
    }

    private void copySelectedToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
    {
      StringBuilder zBuilder = new StringBuilder();

      // In MultiSimple mode any set of lines can be selected; they are copied in list order, one
      // per line.
      foreach(string sValue in listBoxLogger.SelectedItems)
      {
        zBuilder.AppendLine(sValue);
      }

      // the clipboard takes no empty text
      if(0 < zBuilder.Length)
      {
        Clipboard.SetText(zBuilder.ToString());
      }
    }

    private void copyAllToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
    {
      StringBuilder zBuilder = new StringBuilder();

      foreach(string sValue in listBoxLogger.Items)
      {
        zBuilder.AppendLine(sValue);
      }

      if(0 < zBuilder.Length)
      {
        Clipboard.SetText(zBuilder.ToString());
      }
    }

    private void clearToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // Goes through Logger rather than clearing the list here.
      Logger.Clear();
    }
    #endregion

    #region other
    /// <summary>
    /// Sets the tray icon to abnormal as soon as it finds one server or client tab that is not
    /// connected. It shows normal only when every such tab is connected, which includes the case of
    /// no tabs. Calls from other threads are sent to the UI thread.
    /// </summary>
    public static void UpdateState()
    {
      if(s_zInstance.InvokeRequired)
      {
        NoParameterDelegate zDel = UpdateState;
        s_zInstance.Invoke(zDel);
      }
      else
      {
        StatusServerControl zSvrCtrl;
        StatusClientControl zClientCtrl;

        foreach(TabPage zPage in s_zInstance.tabControl.TabPages)
        {
          if(zPage.Tag is StatusServerControl)
          {
            zSvrCtrl = (StatusServerControl)zPage.Tag;
            if(!zSvrCtrl.Connected)
            {
              s_zInstance.notifyIcon.Icon = Resources.Status_Abnormal;
              return;
            }
          }
          else if(zPage.Tag is StatusClientControl)
          {
            zClientCtrl = (StatusClientControl)zPage.Tag;
            if(!zClientCtrl.Connected)
            {
              s_zInstance.notifyIcon.Icon = Resources.Status_Abnormal;
              return;
            }
          }
        }

        s_zInstance.notifyIcon.Icon = Resources.Status_Normal;
      }
    }
    #endregion
  }
}
