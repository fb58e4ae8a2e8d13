/*
 * Hosts one status-board connection inside a tab: a connect button, popup and auto-connect
 * options, a column of status field rows and an optional chat log. Connect builds a popup and a
 * StatusClientUI and starts a worker thread; that client and the worker call back into the public
 * methods here, most of which first re-invoke themselves on the UI thread before touching
 * controls. Field rows are kept twice, in a list for display order and in a dictionary by id, and
 * these plus the two chat lists are guarded by m_zLockObject. Field and chat changes rebuild the
 * popup text through UpdatePopup, outside the lock, while UpdateState decides which buttons are
 * live and whether the 20-tick reconnect countdown runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Reflection;
using StatusBoard.Properties;
using Support.UI;

namespace StatusBoard
{
    /// <summary>
    /// Control for one server connection; it expects to sit on a TabPage inside a TabControl, since
    /// SetTabTitle writes Parent.Text and btnRemove_Click removes that page from its parent.
    /// </summary>
    public class StatusClientControl : UserControl
    {
        /// <summary>
        /// The three button captions double as the connection state marker: btnConnectAction_Click
        /// chooses its action by comparing the button text with these constants, so changing one
        /// caption changes behaviour.
        /// </summary>
        private const string     STR_CONNECT              = "Connect";
        private const string     STR_DISCONNECT           = "Disconnect";
        private const string     STR_CANCEL               = "Cancel";
        /// <summary>
        /// Key under which the credential text box is registered in the QueryPanel and read back in
        /// btnOK_Click; both places must use the same key.
        /// </summary>
        private const string     STR_PASS                 = "STR_CONNECTPASS";
        /// <summary>
        /// Vertical gap above the first field row; row n sits at CONTROL_OFFSET_Y + n *
        /// STATUS_FIELD_CONTROL_HEIGHT.
        /// </summary>
        private const int        CONTROL_OFFSET_Y         = 4;
        /// <summary>
        /// Flag value handed to the non-public ScrollableControl.SetScrollState by
        /// SetupScrollState.
        /// </summary>
        private const int        SCROLL_STATE_FULL_DRAG   = 16;

        /// <summary>
        /// Field rows in display order; the index here is the row's position on screen and the
        /// index used for popup highlighting.
        /// </summary>
        private List<StatusFieldControl>             m_listStatusFieldControls = new List<StatusFieldControl>();
        /// <summary>
        /// Same rows keyed by StatusField.Id; null until UpdateStatusFieldPanel first runs, so a
        /// full field set must arrive before single adds or edits.
        /// </summary>
        private Dictionary<int, StatusFieldControl>  m_dictionaryIdStatusFieldControls;
        private System.Windows.Forms.Timer           m_zReconnectTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Seconds left before an automatic reconnect; reset to 20 and counted down once per 1000
        /// ms tick.
        /// </summary>
        private int                                  m_nReconnectCounter = 20;
        private StatusClientUI                       m_zStatusClientUI;
        private StatusPopup                          m_zStatusPopup;
        private ClientInfo                           m_zClientInfo;
        private Thread                               m_zConnectThread;
        private QueryPanel                           m_zQuery;
        private Panel                                m_panelForStatusFields;
        /// <summary>
        /// Chat history as one string per message, the first 16 characters holding the padded
        /// sender name and the rest the text; index-aligned with m_listChatMessageNameColors and
        /// capped at 128 entries.
        /// </summary>
        private List<string>                         m_listChatMessages = new List<string>();
        private List<Color>                          m_listChatMessageNameColors = new List<Color>();
        /// <summary>
        /// Guards the field list, the dictionary and the chat lists; it is only taken on the UI
        /// thread after any Invoke, so no thread waits on the UI while holding it.
        /// </summary>
        private object                               m_zLockObject = new object();
        /// <summary>
        /// Remembered so a Disconnected report that follows a user-requested disconnect can be
        /// recognised and swallowed in UpdateState.
        /// </summary>
        private ConnectionState                      m_eLastState = ConnectionState.Disconnected;
        private bool                                 m_bAllowEdit;
        private Color                                m_colorNormal     = Color.FromArgb(80, 80, 80);
        private Color                                m_colorHighlighted = Color.Black;
        /// <summary>
        /// Row index drawn bold and black in the popup; -1 highlights nothing.
        /// </summary>
        private int                                  m_nLastUpdatedStatusFieldIndex = -1;
        /// <summary>
        /// Lets the first full field set after each Connect skip the popup refresh when the popup
        /// auto-hides.
        /// </summary>
        private bool                                 m_bFirstStatusFieldSetUpdate = true;
        /// <summary>
        /// Set while the constructor copies saved options into the checkboxes, so their
        /// CheckedChanged handlers do not write the same values back and persist them.
        /// </summary>
        private bool                                 m_bIgnoreEvents;

        private IContainer           components;
        private CheckBox             checkPopupEnabled;
        private Panel                panelMain;
        private Button               btnRemove;
        private Button               btnConnectAction;
        private Button               btnAddItem;
        private Button               btnRemoveItems;
        private CheckBox             checkAutoConnect;
        private PictureBox           pictureBoxLoader;
        private SplitContainer       splitContainer;
        private RichTextBox          richTextChatLog;
        private TextBox              txtChat;
        private Panel                panelChat;
        private TextBox              txtName;
        private Label                label1;
        private Button               btnSend;
        private Label                label2;
        private Button               btnColor;
        private Label                lblReconnectText;
        private Label                lblReconnectTime;
        private CheckBox             checkStaticPopup;
        private Button               btnReset;
        private CheckBox             checkChatInPopup;
        private Button               btnPeers;
        private ContextMenuStrip     contextMenuStripChat;
        private ToolStripMenuItem    clearChatToolStripMenuItem;

        /// <summary>
        /// Builds no child controls and sets no ClientInfo; only the ClientInfo constructor yields
        /// a usable control.
        /// </summary>
        private StatusClientControl()
        {
        }

        /// <summary>
        /// Order matters: UpdateState runs before m_zClientInfo is assigned, so its Disconnected
        /// branch sees a null ClientInfo and starts no reconnect countdown, and m_zStatusPopup is
        /// still null so nothing is shut down. The timer is wired but left disabled until a
        /// Disconnected state with AutoConnect starts it.
        /// </summary>
        public StatusClientControl( ClientInfo zInfo )
        {
            InitializeComponent();

            btnConnectAction.Text = STR_CONNECT;
            UpdateState( ConnectionState.Disconnected );
            m_panelForStatusFields = splitContainer.Panel1;

            m_zClientInfo = zInfo;

            m_bIgnoreEvents = true;
            checkAutoConnect.Checked    = m_zClientInfo.AutoConnect;
            checkPopupEnabled.Checked   = m_zClientInfo.ShowPopup;
            checkStaticPopup.Checked    = !m_zClientInfo.AutoHidePopup;
            checkChatInPopup.Checked    = m_zClientInfo.ShowChatInPopup;
            m_bIgnoreEvents = false;

            m_zReconnectTimer.Tick     += new EventHandler(m_zReconnectTimer_Tick);
            m_zReconnectTimer.Interval  = 1000;
            m_zReconnectTimer.Enabled   = false;

            SetupScrollState( splitContainer.Panel1 );
        }

        /// <summary>
        /// True only once a client object exists and its socket is still alive; false before the
        /// first Connect.
        /// </summary>
        public  bool                   Connected     { get { return ( m_zStatusClientUI != null && !m_zStatusClientUI.IsSocketDead ); } }
        public  StatusClientUI         UIClient      { get { return ( m_zStatusClientUI ); } }
        public  Panel                  MainPanel     { get { return ( panelMain ); } }

        #region Connection
        /// <summary>
        /// Each call replaces the popup and the client object. Show followed by Hide makes the
        /// popup create its window while it stays out of sight, before Initialize and before any
        /// later UpdatePopup checks its InvokeRequired. The connection attempt then runs on a new
        /// thread so the UI stays responsive.
        /// </summary>
        private void Connect()
        {
            m_zStatusPopup = new StatusPopup( m_zClientInfo );
            m_zStatusPopup.Show();
            m_zStatusPopup.Hide();
            m_zStatusPopup.Initialize( m_zClientInfo );
            // Re-armed here so each new connection gets one quiet first field set when the popup
            // auto-hides.
            m_bFirstStatusFieldSetUpdate = true;
            m_zStatusClientUI = new StatusClientUI( this, m_zClientInfo );
            m_zConnectThread = new Thread( ConnectThread );
            m_zConnectThread.Start();
        }

        /// <summary>
        /// Only asks the client to shut down; the buttons and panels change through UpdateState,
        /// which btnConnectAction_Click calls first with DisconnectedByRequest.
        /// </summary>
        public void Disconnect()
        {
            if( null != m_zStatusClientUI )
            {
                m_zStatusClientUI.Shutdown();
            }
        }

        /// <summary>
        /// Runs on the worker thread; UpdateState marshals itself onto the UI thread. A failed
        /// attempt goes straight back to Disconnected, which can start the auto-reconnect
        /// countdown.
        /// </summary>
        private void ConnectThread()
        {
            UpdateState( ConnectionState.Transitioning );

            if( !m_zStatusClientUI.AttemptConnection() )
            {
                UpdateState( ConnectionState.Disconnected );
            }
        }

        /// <summary>
        /// Replaces everything in the main panel with a one-field credential prompt; the caption
        /// says the password is required or optional according to bConnectionPasswordRequired.
        /// btnOK_Click later restores the split container and sends the text.
        /// </summary>
        public void SetupQueryPassword( bool bConnectionPasswordRequired, bool bEditPasswordRequired )
        {
            if( MainPanel.InvokeRequired )
            {
                Invoke( new boolboolParameterDelegate( SetupQueryPassword ), bConnectionPasswordRequired, bEditPasswordRequired );
                return;
            }

            MainPanel.Controls.Clear();
            m_zQuery = new QueryPanel( MainPanel, 160, false );

            m_zQuery.AddVerticalSpace( 8 );
            m_zQuery.AddLabel( "Please supply the necessary credentials. Press OK to continue.", 30 );
            TextBox zText = m_zQuery.AddTextBox( ( bConnectionPasswordRequired ) ? "Password(required)" : "Edit Password (optional)", String.Empty, true, STR_PASS );
            zText.KeyPress += new KeyPressEventHandler( zText_KeyPress );
            m_zQuery.AddButton( "OK", 40, new EventHandler( btnOK_Click ), String.Empty );
        }

        /// <summary>
        /// Enter in the password box acts as the OK button.
        /// </summary>
        private void zText_KeyPress( object sender, KeyPressEventArgs e )
        {
            if( e.KeyChar == '\r' )
            {
                btnOK_Click( sender, new EventArgs() );
            }
        }

        /// <summary>
        /// Needs m_zQuery set by SetupQueryPassword, since it reads the password from it. The panel
        /// is emptied and the split container put back before the credentials are sent, and the
        /// query is dropped afterwards.
        /// </summary>
        public void btnOK_Click( object sender, EventArgs e )
        {
            MainPanel.Controls.Clear();
            MainPanel.Controls.Add( splitContainer );

            m_zStatusClientUI.TransmitCredentials( m_zQuery.GetString( STR_PASS ) );
            m_zQuery = null;
        }

        /// <summary>
        /// The shutdown check and the DisconnectedByRequest check both come before the Invoke, so
        /// they run on whichever thread calls. When a Disconnected report follows a user-requested
        /// disconnect, only the board-wide state is refreshed: m_eLastState stays
        /// DisconnectedByRequest, the panel is left as is and no reconnect countdown starts.
        /// </summary>
        public void UpdateState( ConnectionState eNewState )
        {
            if( StatusBoardUI.ShuttingDown )
            {
                return;
            }

            if( ConnectionState.Disconnected == eNewState && ConnectionState.DisconnectedByRequest == m_eLastState )
            {
                StatusBoardUI.UpdateState();
                return;
            }

            if( InvokeRequired )
            {
                Invoke( new ConnectionStateParameterDelegate( UpdateState ), eNewState );
                return;
            }

            m_eLastState = eNewState;

            switch( eNewState )
            {
                // While connecting, the countdown is stopped and hidden and every editing control
                // is disabled; the action button becomes Cancel.
                case ConnectionState.Transitioning:
                {
                    ResetReconnectTimer( false );
                    pictureBoxLoader.Visible        = true;
                    btnConnectAction.Text           = STR_CANCEL;
                    btnRemove.Enabled               = false;
                    btnAddItem.Enabled              = false;
                    btnRemoveItems.Enabled          = false;
                    btnReset.Enabled                = false;
                    btnPeers.Enabled                = false;
                    checkChatInPopup.Enabled        = false;
                    checkPopupEnabled.Enabled       = false;
                    checkStaticPopup.Enabled        = false;
                    break;
                }
                case ConnectionState.Connected:
                {
                    StatusBoardUI.UpdateState();
                    pictureBoxLoader.Visible    = false;
                    btnConnectAction.Text       = STR_DISCONNECT;
                    btnRemove.Enabled           = true;
                    btnAddItem.Enabled          = true;
                    btnRemoveItems.Enabled      = true;
                    btnReset.Enabled            = true;
                    btnPeers.Enabled            = true;
                    checkChatInPopup.Enabled    = true;
                    checkPopupEnabled.Enabled   = true;
                    checkStaticPopup.Enabled    = true;
                    break;
                }
                // Unlike DisconnectedByRequest, this case restarts the reconnect countdown when
                // AutoConnect is on; both reset the main panel to a hidden split container and
                // shut the popup down.
                case ConnectionState.Disconnected:
                {
                    StatusBoardUI.UpdateState();
                    pictureBoxLoader.Visible    = false;
                    btnConnectAction.Text       = STR_CONNECT;
                    btnRemove.Enabled           = true;
                    btnAddItem.Enabled          = false;
                    btnRemoveItems.Enabled      = false;
                    btnReset.Enabled            = false;
                    btnPeers.Enabled            = false;
                    // Clearing and re-adding the split container also removes any credential
                    // prompt or disconnect-reason labels left in the panel.
                    panelMain.Controls.Clear();
                    splitContainer.Visible      = false;
                    panelMain.Controls.Add( splitContainer );
                    checkChatInPopup.Enabled    = false;
                    checkPopupEnabled.Enabled   = false;
                    checkStaticPopup.Enabled    = false;

                    // m_zClientInfo is null only during the constructor's own UpdateState call.
                    if( null != m_zClientInfo && m_zClientInfo.AutoConnect )
                    {
                        ResetReconnectTimer( true );
                    }

                    if( null != m_zStatusPopup )
                    {
                        m_zStatusPopup.Shutdown();
                    }

                    break;
                }
                case ConnectionState.DisconnectedByRequest:
                {
                    pictureBoxLoader.Visible        = false;
                    btnConnectAction.Text           = STR_CONNECT;
                    btnRemove.Enabled               = true;
                    btnAddItem.Enabled              = false;
                    btnRemoveItems.Enabled          = false;
                    btnReset.Enabled                = false;
                    btnPeers.Enabled                = false;
                    panelMain.Controls.Clear();
                    splitContainer.Visible          = false;
                    panelMain.Controls.Add( splitContainer );
                    checkChatInPopup.Enabled        = false;
                    checkPopupEnabled.Enabled       = false;
                    checkStaticPopup.Enabled        = false;

                    if( null != m_zStatusPopup )
                    {
                        m_zStatusPopup.Shutdown();
                    }

                    break;
                }
            }
        }
        #endregion

        #region Editing
        /// <summary>
        /// Picks where status field rows are placed: the top half of the split container when chat
        /// is on, or the main panel directly when it is off. It must run before rows are added,
        /// since AddStatusFieldControlUnlocked uses whatever panel is current.
        /// </summary>
        public void EnableChat( bool bEnable )
        {
            if( InvokeRequired )
            {
                Invoke( new boolParameterDelegate( EnableChat ), bEnable );
                return;
            }

            splitContainer.Visible = bEnable;

            if( bEnable )
            {
                this.richTextChatLog.Text   = String.Empty;
                m_panelForStatusFields      = splitContainer.Panel1;
            }
            else
            {
                m_panelForStatusFields      = panelMain;
            }
        }

        public void EnableEdit( bool bAllow )
        {
            // Called from the connecting and client threads; a panel touched there would get its
            // handle on the wrong thread.
            if( InvokeRequired )
            {
                Invoke( new boolParameterDelegate( EnableEdit ), bAllow );
                return;
            }

            // Disabling the field panel disables every row inside it; the chat history lists are
            // also emptied here, though the visible chat log text is left alone.
            m_bAllowEdit = bAllow;
            m_panelForStatusFields.Enabled  = m_bAllowEdit;
            btnAddItem.Enabled              = m_bAllowEdit;
            btnRemoveItems.Enabled          = m_bAllowEdit;
            m_listChatMessageNameColors.Clear();
            m_listChatMessages.Clear();
        }

        /// <summary>
        /// Adds a red-on-black label to the main panel; it stays until something clears the panel,
        /// such as the next Disconnected or DisconnectedByRequest state or a credential prompt.
        /// </summary>
        public void DisplayDisconnectReason( string sMessage )
        {
            if( InvokeRequired )
            {
                Invoke( new stringParameterDelegate( DisplayDisconnectReason ), sMessage );
                return;
            }

            Label lbl       = new Label();
            lbl.AutoSize    = true;
            lbl.Text        = sMessage;
            lbl.BackColor   = Color.Black;
            lbl.ForeColor   = Color.Red;
            MainPanel.Controls.Add( lbl );
        }

        /// <summary>
        /// Writes the tab caption on the parent's thread; a null title falls back to the client's
        /// address and port joined by a colon.
        /// </summary>
        public void SetTabTitle( string sTitle )
        {
            if( Parent.InvokeRequired )
            {
                Invoke( new stringParameterDelegate( SetTabTitle ), sTitle );
                return;
            }

            if( null != sTitle )
            {
                Parent.Text = sTitle;
                return;
            }

            Parent.Text = m_zClientInfo.IPAddress + ":" + m_zClientInfo.Port;
        }

        /// <summary>
        /// Always stops the timer and refills the counter to 20; passing true shows the countdown
        /// labels and restarts it, passing false hides them.
        /// </summary>
        public void ResetReconnectTimer( bool bEnable )
        {
            m_nReconnectCounter = 20;
            lblReconnectTime.Text = m_nReconnectCounter.ToString();
            lblReconnectTime.Visible = bEnable;
            lblReconnectText.Visible = bEnable;
            m_zReconnectTimer.Enabled = false;

            if( bEnable )
            {
                m_zReconnectTimer.Enabled = true;
            }
        }

        /// <summary>
        /// After 20 ticks of 1000 ms the counter reaches 0, the countdown is stopped and hidden,
        /// and Connect runs on the UI thread. Example: counter 20 shows 19 after the first tick and
        /// triggers Connect on the twentieth.
        /// </summary>
        private void m_zReconnectTimer_Tick( object sender, EventArgs e )
        {
            --m_nReconnectCounter;
            lblReconnectTime.Text = m_nReconnectCounter.ToString();

            if( 0 == m_nReconnectCounter )
            {
                ResetReconnectTimer( false );
                Connect();
            }
        }
        #endregion

        #region Status Fields
        /// <summary>
        /// Requires a popup from Connect. Builds the whole popup text each time, one "[description]
        /// value" line per row with the last-updated row bold black and the others grey, then an
        /// optional chat tail. The text is built under the lock but handed to the popup after it is
        /// released.
        /// </summary>
        public void UpdatePopup()
        {
            if( m_zStatusPopup.InvokeRequired )
            {
                Invoke(new NoParameterDelegate( UpdatePopup ) );
                return;
            }

            RichTextWriter zWriter = new RichTextWriter();
            zWriter.FontName = "Courier New";

            // NOTE: if lock is required... DO NOT ALLOW this thread to lock while invoking
            lock( m_zLockObject )
            {
                for( int nIndex = 0; nIndex < m_listStatusFieldControls.Count; nIndex++ )
                {
                    StatusField zField = m_listStatusFieldControls[ nIndex ].StatusField;

                    if( nIndex == m_nLastUpdatedStatusFieldIndex )
                    {
                        zWriter.AddBoldText( "[" + zField.Description + "] " );
                        zWriter.AddBoldColorLine( zField.GetValue(), m_colorHighlighted );
                    }
                    else
                    {
                        zWriter.AddText( "[" + zField.Description + "] " );
                        zWriter.AddColorLine( zField.GetValue(), m_colorNormal );
                    }
                }

                if( m_zClientInfo.ShowChatInPopup && m_listChatMessages.Count > 0 )
                {
                    zWriter.AddNewLine();
                    zWriter.AddBoldLine( "[Chat]" );

                    // Shows only the newest PopupChatMessageLimit messages: with 30 stored and a
                    // limit of 10 the loop starts at 20 and shows 20 to 29; with a limit larger
                    // than the count, Math.Max starts it at 0.
                    for( int nIndex = Math.Max( 0, m_listChatMessages.Count - ClientInfoSet.Instance.PopupChatMessageLimit ); nIndex < m_listChatMessages.Count; nIndex++ )
                    {
                        string sLine = m_listChatMessages[ nIndex ];

                        // The first 16 characters are the left-padded name, so Trim removes the
                        // padding before the colon is added.
                        zWriter.AddBoldColorText( sLine.Substring( 0, 16 ).Trim() + ": ", m_listChatMessageNameColors[ nIndex ] );
                        zWriter.AddNewLine( sLine.Substring( 16, sLine.Length - 16 ) );
                    }
                }
            }

            // Whether the popup actually appears or hides afterwards is passed through from the
            // client's ShowPopup and AutoHidePopup settings.
            m_zStatusPopup.UpdateStatus( m_zStatusClientUI.StatusBoardName,
                                         zWriter,
                                         m_zClientInfo.ShowPopup,
                                         m_zClientInfo.AutoHidePopup );
        }

        /// <summary>
        /// Adds one row at the bottom and marks it as the last updated row (Count - 1 after the
        /// add), then refreshes the popup.
        /// </summary>
        public void AddStatusFieldControl( StatusField zField )
        {
            // Marshalled before the lock is taken, so no thread holds the lock while it waits on
            // the UI thread.
            if( InvokeRequired )
            {
                Invoke( new StatusFieldParameterDelegate( AddStatusFieldControl ), zField );
                return;
            }

            lock( m_zLockObject )
            {
                AddStatusFieldControlUnlocked( zField );
                m_nLastUpdatedStatusFieldIndex = m_listStatusFieldControls.Count - 1;
            }

            UpdatePopup();
        }

        /// <summary>
        /// Throws from Dictionary.Add if the id is already present, so ids must be unique within
        /// the current set, and it needs the dictionary created by UpdateStatusFieldPanel. The
        /// row's top is computed from the count before it is appended: with two rows already shown,
        /// the new one sits at CONTROL_OFFSET_Y + 2 * STATUS_FIELD_CONTROL_HEIGHT.
        /// </summary>
        private void AddStatusFieldControlUnlocked( StatusField zField )
        {
            // Its callers already run on the UI thread, under their lock.
            if( InvokeRequired )
            {
                Invoke( new StatusFieldParameterDelegate( AddStatusFieldControlUnlocked ), zField );
                return;
            }

            StatusFieldControl zControl = new StatusFieldControl( zField, this );
            m_dictionaryIdStatusFieldControls.Add( zField.Id, zControl );

            zControl.Anchor = ( AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right );
            zControl.Location = new Point( 0, CONTROL_OFFSET_Y + ( m_listStatusFieldControls.Count * StatusFieldControl.STATUS_FIELD_CONTROL_HEIGHT ) );
            zControl.Size = new Size( m_panelForStatusFields.Width, zControl.Height );

            m_listStatusFieldControls.Add( zControl );

            m_panelForStatusFields.Controls.Add( zControl );
        }

        /// <summary>
        /// The dictionary indexer throws for an id that has no row. The row takes the new field
        /// object, redraws itself, and its list position becomes the popup highlight.
        /// </summary>
        public void EditStatusFieldControl( StatusField zField )
        {
            if( InvokeRequired )
            {
                Invoke( new StatusFieldParameterDelegate( EditStatusFieldControl ), zField );
                return;
            }

            lock( m_zLockObject )
            {
                StatusFieldControl zControl = m_dictionaryIdStatusFieldControls[ zField.Id ];
                zControl.StatusField = zField;
                zControl.UpdateVariables();
                m_nLastUpdatedStatusFieldIndex = m_listStatusFieldControls.IndexOf( zControl );
            }

            UpdatePopup();
        }

        /// <summary>
        /// For each row the remaining ids are scanned; a match removes the row from panel,
        /// dictionary and list, and also drops the id so it cannot match again. After a removal the
        /// index is not advanced, because the next row has shifted into that slot. Ids with no row
        /// are ignored. Survivors are then restacked from the top: rows 5, 7, 9 with id 7 removed
        /// end as 5 at the offset and 9 one row height below.
        /// </summary>
        public void RemoveControls( int[] arrayIds )
        {
            if( InvokeRequired )
            {
                Invoke( new intArrayParameterDelegate( RemoveControls ), arrayIds );
                return;
            }

            lock( m_zLockObject )
            {
                int nIndex = 0;

                List<int> listIds = new List<int>( arrayIds );

                while( nIndex < m_listStatusFieldControls.Count )
                {
                    bool bRemove = false;

                    for( int nIndexCopy = 0; nIndexCopy < listIds.Count; nIndexCopy++ )
                    {
                        if( listIds[ nIndexCopy ] == m_listStatusFieldControls[ nIndex ].StatusField.Id )
                        {
                            m_listStatusFieldControls[ nIndex ].ShutdownLastUpdatedTimer();
                            m_panelForStatusFields.Controls.Remove( m_listStatusFieldControls[ nIndex ] );
                            m_dictionaryIdStatusFieldControls.Remove( listIds[ nIndexCopy ] );
                            m_listStatusFieldControls.RemoveAt( nIndex );
                            listIds.RemoveAt( nIndexCopy );

                            bRemove = true;
                            break;
                        }
                    }

                    if( false == bRemove )
                    {
                        ++nIndex;
                    }
                }

                int nLocationY = CONTROL_OFFSET_Y;

                foreach( StatusFieldControl zControlStatus in m_listStatusFieldControls )
                {
                    zControlStatus.Location = new Point( 0, nLocationY );
                    nLocationY += StatusFieldControl.STATUS_FIELD_CONTROL_HEIGHT;
                }
            }

            UpdatePopup();
        }

        /// <summary>
        /// Returns false when the id has no row or the row is already first (moving up) or last
        /// (moving down). Either way zControlA ends as the upper and zControlB as the lower of the
        /// adjacent pair before the swap.
        /// </summary>
        public bool AdjustControlIndex( int nId, bool bMoveUp, bool bMakeServerRequest )
        {
            if( InvokeRequired )
            {
                return( (bool) Invoke( new intboolboolParameterDelegate( AdjustControlIndex ), nId, bMoveUp, bMakeServerRequest ) );
            }

            lock( m_zLockObject )
            {
                StatusFieldControl zControlA = null;
                StatusFieldControl zControlB = null;
                StatusFieldControl zControlSelected = null;
                int nSelectedIndex = -1;

                nSelectedIndex = GetStatusFieldControlIndex( nId );
                if( -1 == nSelectedIndex )
                {
                    return( false );
                }

                zControlSelected = m_listStatusFieldControls[ nSelectedIndex ];

                if( bMoveUp )
                {
                    // early out
                    if( 0 == nSelectedIndex )
                    {
                        return( false );
                    }

                    // get them
                    zControlA = m_listStatusFieldControls[ nSelectedIndex - 1 ];
                    zControlB = m_listStatusFieldControls[ nSelectedIndex ];

                    // update collection
                    m_listStatusFieldControls.RemoveAt( nSelectedIndex );
                    m_listStatusFieldControls.Insert( nSelectedIndex - 1, zControlSelected );
                }
                else
                {
                    // early out
                    if( m_listStatusFieldControls.Count - 1 == nSelectedIndex )
                    {
                        return( false );
                    }

                    // get them
                    zControlA = m_listStatusFieldControls[ nSelectedIndex ];
                    zControlB = m_listStatusFieldControls[ nSelectedIndex + 1 ];

                    // update collection
                    m_listStatusFieldControls.RemoveAt( nSelectedIndex );
                    m_listStatusFieldControls.Insert( nSelectedIndex + 1, zControlSelected );
                }

                // update positions
                zControlA.Location = new Point( zControlA.Location.X, zControlA.Location.Y + StatusFieldControl.STATUS_FIELD_CONTROL_HEIGHT );
                zControlB.Location = new Point( zControlSelected.Location.X, zControlSelected.Location.Y - StatusFieldControl.STATUS_FIELD_CONTROL_HEIGHT );

                // Both directions are sent as moving the upper row of the pair down, which is the
                // same swap.
                if( bMakeServerRequest )
                {
                    UIClient.RequestMoveItemDown( zControlA.StatusField.Id );
                }
            }
            UpdatePopup();
            return( true );
        }

        /// <summary>
        /// Replaces every row: the old rows' timers are stopped, fresh list and dictionary objects
        /// are created, and each field is re-added in the set's order. The panel of the moment is
        /// used, so EnableChat must already have chosen it.
        /// </summary>
        public void UpdateStatusFieldPanel( StatusFieldSet zSet )
        {
            if( InvokeRequired )
            {
                Invoke( new StatusFieldSetParameterDelegate( UpdateStatusFieldPanel ), zSet );
                return;
            }

            lock( m_zLockObject )
            {
                m_panelForStatusFields.Controls.Clear();

                foreach( StatusFieldControl zControl in m_listStatusFieldControls )
                {
                    zControl.ShutdownLastUpdatedTimer();
                }

                m_dictionaryIdStatusFieldControls = new Dictionary<int, StatusFieldControl>();
                m_listStatusFieldControls = new List<StatusFieldControl>();

                foreach( StatusField zField in zSet.Fields )
                {
                    AddStatusFieldControlUnlocked( zField );
                }
            }

            // Only the first set after a Connect, and only when the popup auto-hides, skips the
            // refresh; the flag is cleared so later sets refresh normally.
            if( m_bFirstStatusFieldSetUpdate && m_zClientInfo.AutoHidePopup )
            {
                m_bFirstStatusFieldSetUpdate = false;
                return;
            }

            UpdatePopup();
        }

        /// <summary>
        /// Linear search by field id over the display list; -1 means no row. Callers hold the lock.
        /// </summary>
        private int GetStatusFieldControlIndex( int nId )
        {
            for( int nIndex = 0; nIndex < m_listStatusFieldControls.Count; nIndex++ )
            {
                if( nId == m_listStatusFieldControls[ nIndex ].StatusField.Id )
                {
                    return( nIndex );
                }
            }

            return( -1 );
        }
        #endregion

        #region Chat
        /// <summary>
        /// An empty message is dropped before any marshalling. The message is stored as name plus
        /// text, so the name is expected to fill exactly the first 16 characters; btnSend_Click
        /// pads it to that width. When the 129th message arrives the oldest is removed from both
        /// lists, keeping them the same length and index-aligned. The whole log is then rewritten
        /// and scrolled to the end.
        /// </summary>
        public void AddChatText( Color colorNameString, string sName, string sMessage, bool bMakeServerRequest )
        {
            if( 0 == sMessage.Length )
            {
                return;
            }

            if( InvokeRequired )
            {
                Invoke( new ColorstringstringboolParameterDelegate( AddChatText ), colorNameString, sName, sMessage, bMakeServerRequest );
                return;
            }

            lock( m_zLockObject )
            {
                m_listChatMessages.Add( sName + sMessage );
                m_listChatMessageNameColors.Add( colorNameString );

                if( m_listChatMessages.Count > 128 )
                {
                    m_listChatMessages.RemoveAt( 0 );
                    m_listChatMessageNameColors.RemoveAt( 0 );
                }

                RichTextWriter zWriter = new RichTextWriter();
                zWriter.FontName = richTextChatLog.Font.Name;

                for( int nIndex = 0; nIndex < m_listChatMessages.Count; nIndex++ )
                {
                    string sLine = m_listChatMessages[ nIndex ];

                    zWriter.AddBoldColorText( sLine.Substring( 0, 16 ) + ": ", m_listChatMessageNameColors[ nIndex ] );
                    zWriter.AddNewLine( sLine.Substring( 16, sLine.Length - 16 ) );
                }

                richTextChatLog.Rtf = zWriter.GetRichText();
                richTextChatLog.SelectionStart = richTextChatLog.TextLength;
                richTextChatLog.ScrollToCaret();
            }

            // The server is told only when bMakeServerRequest is true; the popup is refreshed only
            // when it shows chat.
            if( bMakeServerRequest )
            {
                m_zStatusClientUI.RequestChatMessage( colorNameString, sName, sMessage );
            }

            if( m_zClientInfo.ShowChatInPopup )
            {
                UpdatePopup();
            }
        }

        /// <summary>
        /// Enter sends the typed message the same way as the Send button.
        /// </summary>
        private void txtChat_KeyDown( object sender, KeyEventArgs e )
        {
            Keys zCurButton = e.KeyCode;
            switch( zCurButton )
            {
                case Keys.Enter:
                {
                    btnSend_Click( sender, new EventArgs() );
                    break;
                }
                default:
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Only absolute http, https, ftp and mailto links are opened; file paths, UNC paths and
        /// unparsable text are ignored.
        /// </summary>
        private void richTextChatLog_LinkClicked( object sender, LinkClickedEventArgs e )
        {
            Uri zUri;
            if( !Uri.TryCreate( e.LinkText, UriKind.Absolute, out zUri ) || zUri.IsFile || zUri.IsUnc )
            {
                return;
            }

            if( zUri.Scheme != Uri.UriSchemeHttp &&
                zUri.Scheme != Uri.UriSchemeHttps &&
                zUri.Scheme != Uri.UriSchemeFtp &&
                zUri.Scheme != Uri.UriSchemeMailto )
            {
                return;
            }

            // Mono's shell opens no addresses, so there the desktop's opener is asked.
            if( Environment.OSVersion.Platform == PlatformID.Unix )
            {
                // The address is wrapped in double quotes so it reaches xdg-open as a single
                // argument.
                System.Diagnostics.Process.Start( "xdg-open", "\"" + zUri.AbsoluteUri + "\"" );
            }
            else
            {
                System.Diagnostics.Process.Start( zUri.AbsoluteUri );
            }
        }

        /// <summary>
        /// Empties both parallel lists together so their indexes stay aligned, then blanks the
        /// visible log.
        /// </summary>
        private void clearChatToolStripMenuItem_Click( object sender, EventArgs e )
        {
            m_listChatMessages.Clear();
            m_listChatMessageNameColors.Clear();
            richTextChatLog.Text = String.Empty;
        }

        /// <summary>
        /// txtName allows at most 16 characters, so PadLeft yields exactly 16: "bob" becomes 13
        /// spaces then "bob", and "hello" is stored as that padded name followed by "hello". The
        /// name's colour travels with the message, and the input box is cleared even when nothing
        /// was sent.
        /// </summary>
        private void btnSend_Click( object sender, EventArgs e )
        {
           AddChatText( txtName.ForeColor, txtName.Text.PadLeft( 16, ' ' ), txtChat.Text, true );
           txtChat.Text = String.Empty;
        }

        /// <summary>
        /// The dialog starts from the current name colour; only OK changes it.
        /// </summary>
        private void btnColor_Click( object sender, EventArgs e )
        {
            RGBColorSelectDialog zDialog = new RGBColorSelectDialog();
            zDialog.SetColor( txtName.ForeColor );

            if( DialogResult.OK == zDialog.ShowDialog( this ) )
            {
                txtName.ForeColor = zDialog.Color;
            }
        }
        #endregion

        #region Options
        /// <summary>
        /// Auto-connecting happens on Load, once the control has been created, rather than in the
        /// constructor.
        /// </summary>
        private void StatusClientControl_Load( object sender, EventArgs e )
        {
            if( m_zClientInfo.AutoConnect )
            {
                Connect();
            }
        }

        private void checkAutoConnect_CheckedChanged( object sender, EventArgs e )
        {
            if( m_bIgnoreEvents )
            {
                return;
            }

            m_zClientInfo.AutoConnect = checkAutoConnect.Checked;
            ClientInfoSet.Persist();
        }

        private void checkStaticPopup_CheckedChanged( object sender, EventArgs e )
        {
            if( m_bIgnoreEvents )
            {
                return;
            }

            // Inverted mapping: a checked Static Popup means the popup does not auto-hide. The
            // popup is refreshed straight away, which needs a popup from Connect; this box is
            // enabled only in the Connected state.
            m_zClientInfo.AutoHidePopup = !checkStaticPopup.Checked;
            ClientInfoSet.Persist();
            UpdatePopup();
        }

        private void checkChatInPopup_CheckedChanged( object sender, EventArgs e )
        {
            if( m_bIgnoreEvents )
            {
                return;
            }

            m_zClientInfo.ShowChatInPopup = checkChatInPopup.Checked;
            ClientInfoSet.Persist();
        }

        /// <summary>
        /// After confirmation the countdown is stopped and disposed, the client is asked to shut
        /// down, each row's timer is stopped, and the connection's ClientInfo is removed from the
        /// saved set, preferring the client object's copy when one exists. Finally the tab page
        /// holding this control is removed from its TabControl.
        /// </summary>
        private void btnRemove_Click( object sender, EventArgs e )
        {
            DialogResult eResult = MessageBox.Show( this, "Are you sure you want to remove this connection?", "Remove Connection?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 );

            if( DialogResult.Yes == eResult )
            {
                m_zReconnectTimer.Enabled = false;
                m_zReconnectTimer.Dispose();

                Disconnect();

                foreach( StatusFieldControl zControl in m_listStatusFieldControls )
                {
                    zControl.ShutdownLastUpdatedTimer();
                }

                ClientInfoSet.Instance.RemoveClientInfo( null != m_zStatusClientUI ? m_zStatusClientUI.ClientInformation : m_zClientInfo );

                TabPage zTabPage = Parent as TabPage;
                TabControl zContainer = zTabPage.Parent as TabControl;
                zContainer.TabPages.Remove( zTabPage );
            }
        }

        /// <summary>
        /// The caption tells which state the control is in. For Disconnect and Cancel,
        /// DisconnectedByRequest is set first so that a later Disconnected report is swallowed by
        /// UpdateState instead of starting a reconnect countdown; Cancel aborts the connect thread
        /// instead of asking the client to shut down.
        /// </summary>
        private void btnConnectAction_Click( object sender, EventArgs e )
        {
            switch( btnConnectAction.Text )
            {
                case STR_CONNECT:
                {
                    Connect();
                    break;
                }
                case STR_DISCONNECT:
                {
                    UpdateState( ConnectionState.DisconnectedByRequest );
                    Disconnect();
                    break;
                }
                case STR_CANCEL:
                {
                    UpdateState( ConnectionState.DisconnectedByRequest );
                    m_zConnectThread.Abort();
                    break;
                }
            }
        }

        private void checkPopupEnabled_CheckedChanged( object sender, EventArgs e )
        {
            if( m_bIgnoreEvents )
            {
                return;
            }

            m_zClientInfo.ShowPopup = checkPopupEnabled.Checked;
            ClientInfoSet.Persist();
        }

        /// <summary>
        /// Only sends a reset request after confirmation; no row is changed here.
        /// </summary>
        private void btnReset_Click( object sender, EventArgs e )
        {
            DialogResult eResult = MessageBox.Show( this, "Are you sure you want to reset all status fields?", "Reset All", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 );

            if( DialogResult.Yes == eResult )
            {
                m_zStatusClientUI.RequestStatusFieldsReset();
            }
        }

        private void btnPeers_Click( object sender, EventArgs e )
        {
            m_zStatusClientUI.RequestPeers();
        }

        /// <summary>
        /// Does nothing with no rows. The ids are copied under the lock, but the modal dialog runs
        /// after it is released. Unchecked ids are then filtered out in place without advancing the
        /// index after a removal; the remaining ids are sent to the server and the rows removed
        /// locally straight away.
        /// </summary>
        private void btnRemoveItems_Click( object sender, EventArgs e )
        {
            if( 0 == m_listStatusFieldControls.Count )
            {
                return;
            }

            QueryPanelDialog zQuery = new QueryPanelDialog( "Remove Items", 480, false );
            zQuery.SetIcon( Properties.Resources.Status_Normal );
            zQuery.AddLabel( "Checked items will be removed.", 24 );

            List<int> listIds = new List<int>();

            lock( m_zLockObject )
            {
                foreach( StatusFieldControl zControl in m_listStatusFieldControls )
                {
                    listIds.Add( zControl.StatusField.Id );
                    // Each checkbox is keyed by the field id as text, which GetBool reads back
                    // below.
                    zQuery.AddCheckBox( zControl.StatusField.Description, false, zControl.StatusField.Id.ToString() );
                }
            }

            DialogResult eResult = zQuery.ShowDialog( this );

            if( DialogResult.OK == eResult )
            {
                int nIndex = 0;
                while( nIndex < listIds.Count )
                {
                    if( !zQuery.GetBool( listIds[ nIndex ].ToString() ) )
                    {
                        listIds.RemoveAt( nIndex );
                        continue;
                    }

                    ++nIndex;
                }

                if( 0 < listIds.Count )
                {
                    int[] arrayIds = listIds.ToArray();
                    m_zStatusClientUI.RequestRemoveItems( arrayIds );
                    RemoveControls( arrayIds );
                }
            }
        }

        /// <summary>
        /// The new field starts with id -1 and a default description; after the editor returns OK
        /// it is only sent as a request, and no row is added here.
        /// </summary>
        private void btnAddItem_Click( object sender, EventArgs e )
        {
            StatusField zField = new StatusField( -1, "New Item", String.Empty, null, FieldType.TextBox );
            DialogResult eResult = StatusFieldEditor.Instance( zField, false ).ShowDialog( this );

            if( DialogResult.OK == eResult )
            {
                m_zStatusClientUI.RequestAddItem( zField );
            }
        }
        #endregion

        /// <summary>
        /// Uses reflection to call ScrollableControl's non-public SetScrollState with
        /// SCROLL_STATE_FULL_DRAG set to true; the constructor applies it to the status field half
        /// of the split container.
        /// </summary>
        public static void SetupScrollState(ScrollableControl scrollableControl)
        {
            Type type = typeof(ScrollableControl);
            MethodInfo method = type.GetMethod("SetScrollState", BindingFlags.Instance | BindingFlags.NonPublic);
            method.Invoke(scrollableControl, new object[] { SCROLL_STATE_FULL_DRAG, true });
        }

        /// <summary>
        /// Disposes the designer's component container, which owns the chat context menu, then the
        /// base control and its children.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Designer layout; the split container starts hidden and is shown by EnableChat. txtName's
        /// MaxLength of 16 matches the 16-character name prefix that the chat code slices off, and
        /// txtChat accepts up to 255 characters.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager( typeof( StatusClientControl ) );
            this.checkPopupEnabled = new CheckBox();
            this.panelMain = new Panel();
            this.splitContainer = new SplitContainer();
            this.panelChat = new Panel();
            this.btnColor = new Button();
            this.btnSend = new Button();
            this.label2 = new Label();
            this.label1 = new Label();
            this.txtName = new TextBox();
            this.richTextChatLog = new RichTextBox();
            this.txtChat = new TextBox();
            this.btnRemove = new Button();
            this.btnConnectAction = new Button();
            this.btnAddItem = new Button();
            this.btnRemoveItems = new Button();
            this.checkAutoConnect = new CheckBox();
            this.pictureBoxLoader = new PictureBox();
            this.lblReconnectText = new Label();
            this.lblReconnectTime = new Label();
            this.checkStaticPopup = new CheckBox();
            this.btnReset = new Button();
            this.checkChatInPopup = new CheckBox();
            this.btnPeers = new Button();
            this.contextMenuStripChat = new ContextMenuStrip( this.components );
            this.clearChatToolStripMenuItem = new ToolStripMenuItem();
            this.panelMain.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.panelChat.SuspendLayout();
            ( (ISupportInitialize)( this.pictureBoxLoader ) ).BeginInit();
            this.contextMenuStripChat.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkPopupEnabled
            // 
            this.checkPopupEnabled.Anchor = ( (AnchorStyles)( ( AnchorStyles.Top | AnchorStyles.Right ) ) );
            this.checkPopupEnabled.Location = new Point( 525, 77 );
            this.checkPopupEnabled.Name = "checkPopupEnabled";
            this.checkPopupEnabled.Size = new Size( 99, 18 );
            this.checkPopupEnabled.TabIndex = 2;
            this.checkPopupEnabled.Text = "Popup Enabled";
            this.checkPopupEnabled.UseVisualStyleBackColor = true;
            this.checkPopupEnabled.CheckedChanged += new EventHandler( this.checkPopupEnabled_CheckedChanged );
            // 
            // panelMain
            // 
            this.panelMain.Anchor = ( (AnchorStyles)( ( ( ( AnchorStyles.Top | AnchorStyles.Bottom ) | AnchorStyles.Left ) | AnchorStyles.Right ) ) );
            this.panelMain.BackColor = SystemColors.Control;
            this.panelMain.BorderStyle = BorderStyle.FixedSingle;
            this.panelMain.Controls.Add( this.splitContainer );
            this.panelMain.Location = new Point( 3, 3 );
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new Size( 517, 340 );
            this.panelMain.TabIndex = 10;
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = DockStyle.Fill;
            this.splitContainer.Location = new Point( 0, 0 );
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.AutoScroll = true;
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add( this.panelChat );
            this.splitContainer.Size = new Size( 515, 338 );
            this.splitContainer.SplitterDistance = 162;
            this.splitContainer.TabIndex = 0;
            this.splitContainer.Visible = false;
            // 
            // panelChat
            // 
            this.panelChat.BorderStyle = BorderStyle.Fixed3D;
            this.panelChat.Controls.Add( this.btnColor );
            this.panelChat.Controls.Add( this.btnSend );
            this.panelChat.Controls.Add( this.label2 );
            this.panelChat.Controls.Add( this.label1 );
            this.panelChat.Controls.Add( this.txtName );
            this.panelChat.Controls.Add( this.richTextChatLog );
            this.panelChat.Controls.Add( this.txtChat );
            this.panelChat.Dock = DockStyle.Fill;
            this.panelChat.Location = new Point( 0, 0 );
            this.panelChat.Name = "panelChat";
            this.panelChat.Size = new Size( 515, 172 );
            this.panelChat.TabIndex = 2;
            // 
            // btnColor
            // 
            this.btnColor.Anchor = ( (AnchorStyles)( ( AnchorStyles.Bottom | AnchorStyles.Left ) ) );
            this.btnColor.Location = new Point( 192, 119 );
            this.btnColor.Name = "btnColor";
            this.btnColor.Size = new Size( 70, 20 );
            this.btnColor.TabIndex = 2;
            this.btnColor.Text = "Text Color";
            this.btnColor.UseVisualStyleBackColor = true;
            this.btnColor.Click += new EventHandler( this.btnColor_Click );
            // 
            // btnSend
            // 
            this.btnSend.Anchor = ( (AnchorStyles)( ( AnchorStyles.Bottom | AnchorStyles.Right ) ) );
            this.btnSend.Location = new Point( 466, 145 );
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new Size( 42, 20 );
            this.btnSend.TabIndex = 4;
            this.btnSend.Text = "Send";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new EventHandler( this.btnSend_Click );
            // 
            // label2
            // 
            this.label2.Anchor = ( (AnchorStyles)( ( AnchorStyles.Bottom | AnchorStyles.Left ) ) );
            this.label2.Location = new Point( 3, 145 );
            this.label2.Name = "label2";
            this.label2.Size = new Size( 57, 20 );
            this.label2.TabIndex = 12;
            this.label2.Text = "Message:";
            this.label2.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            this.label1.Anchor = ( (AnchorStyles)( ( AnchorStyles.Bottom | AnchorStyles.Left ) ) );
            this.label1.Location = new Point( 3, 119 );
            this.label1.Name = "label1";
            this.label1.Size = new Size( 57, 20 );
            this.label1.TabIndex = 11;
            this.label1.Text = "Chat ID:";
            this.label1.TextAlign = ContentAlignment.MiddleRight;
            // 
            // txtName
            // 
            this.txtName.Anchor = ( (AnchorStyles)( ( AnchorStyles.Bottom | AnchorStyles.Left ) ) );
            this.txtName.Font = new Font( "Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.txtName.Location = new Point( 66, 119 );
            this.txtName.MaxLength = 16;
            this.txtName.Name = "txtName";
            this.txtName.Size = new Size( 120, 20 );
            this.txtName.TabIndex = 1;
            // 
            // richTextChatLog
            // 
            this.richTextChatLog.Anchor = ( (AnchorStyles)( ( ( ( AnchorStyles.Top | AnchorStyles.Bottom ) | AnchorStyles.Left ) | AnchorStyles.Right ) ) );
            this.richTextChatLog.BackColor = Color.White;
            this.richTextChatLog.ContextMenuStrip = this.contextMenuStripChat;
            this.richTextChatLog.Font = new Font( "Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.richTextChatLog.Location = new Point( 1, 1 );
            this.richTextChatLog.Name = "richTextChatLog";
            this.richTextChatLog.ReadOnly = true;
            this.richTextChatLog.Size = new Size( 509, 110 );
            this.richTextChatLog.TabIndex = 0;
            this.richTextChatLog.Text = "";
            this.richTextChatLog.LinkClicked += new LinkClickedEventHandler( this.richTextChatLog_LinkClicked );
            // 
            // txtChat
            // 
            this.txtChat.Anchor = ( (AnchorStyles)( ( ( AnchorStyles.Bottom | AnchorStyles.Left ) | AnchorStyles.Right ) ) );
            this.txtChat.Font = new Font( "Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.txtChat.Location = new Point( 66, 145 );
            this.txtChat.MaxLength = 255;
            this.txtChat.Name = "txtChat";
            this.txtChat.Size = new Size( 393, 20 );
            this.txtChat.TabIndex = 3;
            this.txtChat.KeyDown += new KeyEventHandler( this.txtChat_KeyDown );
            // 
            // btnRemove
            // 
            this.btnRemove.Anchor = ( (AnchorStyles)( ( AnchorStyles.Top | AnchorStyles.Right ) ) );
            this.btnRemove.Location = new Point( 526, 32 );
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new Size( 99, 39 );
            this.btnRemove.TabIndex = 1;
            this.btnRemove.Text = "Remove Connection";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new EventHandler( this.btnRemove_Click );
            // 
            // btnConnectAction
            // 
            this.btnConnectAction.Anchor = ( (AnchorStyles)( ( AnchorStyles.Top | AnchorStyles.Right ) ) );
            this.btnConnectAction.Location = new Point( 526, 3 );
            this.btnConnectAction.Name = "btnConnectAction";
            this.btnConnectAction.Size = new Size( 99, 23 );
            this.btnConnectAction.TabIndex = 0;
            this.btnConnectAction.Text = STR_CONNECT;
            this.btnConnectAction.UseVisualStyleBackColor = true;
            this.btnConnectAction.Click += new EventHandler( this.btnConnectAction_Click );
            // 
            // btnAddItem
            // 
            this.btnAddItem.Anchor = ( (AnchorStyles)( ( AnchorStyles.Top | AnchorStyles.Right ) ) );
            this.btnAddItem.Location = new Point( 526, 170 );
            this.btnAddItem.Name = "btnAddItem";
            this.btnAddItem.Size = new Size( 99, 23 );
            this.btnAddItem.TabIndex = 5;
            this.btnAddItem.Text = "Add Item";
            this.btnAddItem.UseVisualStyleBackColor = true;
            this.btnAddItem.Click += new EventHandler( this.btnAddItem_Click );
            // 
            // btnRemoveItems
            // 
            this.btnRemoveItems.Anchor = ( (AnchorStyles)( ( AnchorStyles.Top | AnchorStyles.Right ) ) );
            this.btnRemoveItems.Location = new Point( 525, 199 );
            this.btnRemoveItems.Name = "btnRemoveItems";
            this.btnRemoveItems.Size = new Size( 99, 23 );
            this.btnRemoveItems.TabIndex = 6;
            this.btnRemoveItems.Text = "Remove Item(s)";
            this.btnRemoveItems.UseVisualStyleBackColor = true;
            this.btnRemoveItems.Click += new EventHandler( this.btnRemoveItems_Click );
            // 
            // checkAutoConnect
            // 
            this.checkAutoConnect.Anchor = ( (AnchorStyles)( ( AnchorStyles.Bottom | AnchorStyles.Right ) ) );
            this.checkAutoConnect.Location = new Point( 526, 254 );
            this.checkAutoConnect.Name = "checkAutoConnect";
            this.checkAutoConnect.Size = new Size( 99, 18 );
            this.checkAutoConnect.TabIndex = 8;
            this.checkAutoConnect.Text = "Auto Connect";
            this.checkAutoConnect.UseVisualStyleBackColor = true;
            this.checkAutoConnect.CheckedChanged += new EventHandler( this.checkAutoConnect_CheckedChanged );
            // 
            // pictureBoxLoader
            // 
            this.pictureBoxLoader.Anchor = ( (AnchorStyles)( ( AnchorStyles.Bottom | AnchorStyles.Right ) ) );
            this.pictureBoxLoader.BackColor = SystemColors.Control;
            this.pictureBoxLoader.Image = ( (Image)( resources.GetObject( "pictureBoxLoader.Image" ) ) );
            this.pictureBoxLoader.Location = new Point( 594, 312 );
            this.pictureBoxLoader.Name = "pictureBoxLoader";
            this.pictureBoxLoader.Size = new Size( 31, 31 );
            this.pictureBoxLoader.TabIndex = 0;
            this.pictureBoxLoader.TabStop = false;
            // 
            // lblReconnectText
            // 
            this.lblReconnectText.Anchor = ( (AnchorStyles)( ( AnchorStyles.Bottom | AnchorStyles.Right ) ) );
            this.lblReconnectText.Location = new Point( 525, 277 );
            this.lblReconnectText.Name = "lblReconnectText";
            this.lblReconnectText.Size = new Size( 65, 32 );
            this.lblReconnectText.TabIndex = 11;
            this.lblReconnectText.Text = "Reconnect Attempt in: ";
            this.lblReconnectText.TextAlign = ContentAlignment.BottomLeft;
            this.lblReconnectText.Visible = false;
            // 
            // lblReconnectTime
            // 
            this.lblReconnectTime.Anchor = ( (AnchorStyles)( ( AnchorStyles.Bottom | AnchorStyles.Right ) ) );
            this.lblReconnectTime.Location = new Point( 591, 277 );
            this.lblReconnectTime.Name = "lblReconnectTime";
            this.lblReconnectTime.Size = new Size( 34, 32 );
            this.lblReconnectTime.TabIndex = 12;
            this.lblReconnectTime.Text = "60s";
            this.lblReconnectTime.TextAlign = ContentAlignment.BottomLeft;
            this.lblReconnectTime.Visible = false;
            // 
            // checkStaticPopup
            // 
            this.checkStaticPopup.Anchor = ( (AnchorStyles)( ( AnchorStyles.Top | AnchorStyles.Right ) ) );
            this.checkStaticPopup.Location = new Point( 525, 101 );
            this.checkStaticPopup.Name = "checkStaticPopup";
            this.checkStaticPopup.Size = new Size( 99, 18 );
            this.checkStaticPopup.TabIndex = 3;
            this.checkStaticPopup.Text = "Static Popup";
            this.checkStaticPopup.UseVisualStyleBackColor = true;
            this.checkStaticPopup.CheckedChanged += new EventHandler( this.checkStaticPopup_CheckedChanged );
            // 
            // btnReset
            // 
            this.btnReset.Anchor = ( (AnchorStyles)( ( AnchorStyles.Top | AnchorStyles.Right ) ) );
            this.btnReset.Location = new Point( 525, 228 );
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new Size( 99, 23 );
            this.btnReset.TabIndex = 7;
            this.btnReset.Text = "Reset All";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new EventHandler( this.btnReset_Click );
            // 
            // checkChatInPopup
            // 
            this.checkChatInPopup.Anchor = ( (AnchorStyles)( ( AnchorStyles.Top | AnchorStyles.Right ) ) );
            this.checkChatInPopup.Location = new Point( 525, 125 );
            this.checkChatInPopup.Name = "checkChatInPopup";
            this.checkChatInPopup.Size = new Size( 99, 39 );
            this.checkChatInPopup.TabIndex = 4;
            this.checkChatInPopup.Text = "Show Chat in Popup";
            this.checkChatInPopup.UseVisualStyleBackColor = true;
            this.checkChatInPopup.CheckedChanged += new EventHandler( this.checkChatInPopup_CheckedChanged );
            // 
            // btnPeers
            // 
            this.btnPeers.Anchor = ( (AnchorStyles)( ( AnchorStyles.Bottom | AnchorStyles.Right ) ) );
            this.btnPeers.Location = new Point( 525, 320 );
            this.btnPeers.Name = "btnPeers";
            this.btnPeers.Size = new Size( 63, 23 );
            this.btnPeers.TabIndex = 13;
            this.btnPeers.Text = "Peers";
            this.btnPeers.UseVisualStyleBackColor = true;
            this.btnPeers.Click += new EventHandler( this.btnPeers_Click );
            // 
            // contextMenuStripChat
            // 
            this.contextMenuStripChat.Items.AddRange( new ToolStripItem[] {
            this.clearChatToolStripMenuItem} );
            this.contextMenuStripChat.Name = "contextMenuStripChat";
            this.contextMenuStripChat.RenderMode = ToolStripRenderMode.System;
            this.contextMenuStripChat.Size = new Size( 153, 48 );
            // 
            // clearChatToolStripMenuItem
            // 
            this.clearChatToolStripMenuItem.Name = "clearChatToolStripMenuItem";
            this.clearChatToolStripMenuItem.Size = new Size( 152, 22 );
            this.clearChatToolStripMenuItem.Text = "Clear Chat";
            this.clearChatToolStripMenuItem.Click += new EventHandler( this.clearChatToolStripMenuItem_Click );
            // 
            // StatusClientControl
            // 
            this.AutoScaleDimensions = new SizeF( 6F, 13F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add( this.btnPeers );
            this.Controls.Add( this.checkChatInPopup );
            this.Controls.Add( this.btnReset );
            this.Controls.Add( this.checkStaticPopup );
            this.Controls.Add( this.lblReconnectTime );
            this.Controls.Add( this.lblReconnectText );
            this.Controls.Add( this.checkAutoConnect );
            this.Controls.Add( this.btnConnectAction );
            this.Controls.Add( this.pictureBoxLoader );
            this.Controls.Add( this.panelMain );
            this.Controls.Add( this.btnRemoveItems );
            this.Controls.Add( this.checkPopupEnabled );
            this.Controls.Add( this.btnRemove );
            this.Controls.Add( this.btnAddItem );
            this.MinimumSize = new Size( 628, 346 );
            this.Name = "StatusClientControl";
            this.Size = new Size( 628, 346 );
            this.Load += new EventHandler( this.StatusClientControl_Load );
            this.panelMain.ResumeLayout( false );
            this.splitContainer.Panel2.ResumeLayout( false );
            this.splitContainer.ResumeLayout( false );
            this.panelChat.ResumeLayout( false );
            this.panelChat.PerformLayout();
            ( (ISupportInitialize)( this.pictureBoxLoader ) ).EndInit();
            this.contextMenuStripChat.ResumeLayout( false );
            this.ResumeLayout( false );
        }
        #endregion

        /// <summary>
        /// Delegate types for the Invoke calls above; each matches the signature of the method that
        /// re-invokes itself with it, and the bool-returning one lets AdjustControlIndex pass its
        /// result back across threads.
        /// </summary>
        private delegate void ColorstringstringboolParameterDelegate( Color zColor, string sOne, string sTwo, bool bFlag );
        private delegate void ConnectionStateParameterDelegate( ConnectionState eState );
        private delegate void NoParameterDelegate();
        private delegate void StatusFieldParameterDelegate( StatusField zField );
        private delegate void StatusFieldSetParameterDelegate( StatusFieldSet zFieldSet );
        private delegate void boolParameterDelegate( bool bFlag );
        private delegate void boolboolParameterDelegate( bool bFlag, bool bOtherFlag );
        private delegate void intArrayParameterDelegate( int[] arrayIds );
        private delegate bool intboolboolParameterDelegate( int nId, bool bFlag, bool bOtherFlag );
        private delegate void stringParameterDelegate( string sInput );
    }
}
