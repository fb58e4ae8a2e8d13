/*
 * Provides the tab for one server. It shows the set's settings, and its button starts or stops a
 * StatusServer built from that set. The set is written to its .server.xml file as soon as the tab
 * is created and again on every stop. m_zStatusServer is kept only after a successful Start and is
 * cleared on stop; Connected, UpdateControls and the button all depend on it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Support.IO;

namespace StatusBoard
{
    /// <summary>
    /// The server tab: starts and stops one StatusServer and keeps its set in the .server.xml file.
    /// </summary>
    public class StatusServerControl : UserControl
    {
        private const string     STR_START                = "Start";
        private const string     STR_STOP                 = "Stop";

        private ServerStatusFieldSet                 m_zServerSet;
        private StatusServer                         m_zStatusServer;
        private string                               m_sFile;

        private Label                lblInfo;
        private Label                lblState;
        private Button               btnStartStop;

        private delegate void NoParameterDelegate();

        public StatusServerControl( ServerStatusFieldSet zServerSet, string sFile )
        {
            InitializeComponent();

            m_zServerSet = zServerSet;
            // New... passes a bare name and the load a full path; both end up beside the program.
            m_sFile = Path.Combine( Application.StartupPath, sFile );
            // Writing at once creates the file for a new server before that server is ever
            // started.
            m_zServerSet.Serialize( m_sFile );

            // Passwords are only reported as set or not set; their values are never shown.
            lblInfo.Text = "Port: " + m_zServerSet.Port + Environment.NewLine +
                           "Connect Password: " + ( string.IsNullOrEmpty( m_zServerSet.ConnectPassword ) ? "no" : "yes" ) + Environment.NewLine +
                           "Edit Password: " + ( string.IsNullOrEmpty( m_zServerSet.EditPassword ) ? "no" : "yes" ) + Environment.NewLine +
                           "Chat: " + ( m_zServerSet.ChatEnabled ? "on" : "off" ) + Environment.NewLine +
                           "Auto Start: " + ( m_zServerSet.AutoStart ? "on" : "off" ) + Environment.NewLine +
                           "File: " + m_sFile;
            UpdateControls();
        }

        /// <summary>
        /// A server counts as running only if one exists and its listen flag is set.
        /// </summary>
        public  bool                   Connected     { get { return ( null != m_zStatusServer && m_zStatusServer.Listening ); } }

        public void RefreshTabPageTitle()
        {
            // Sets the containing control's title; for example, a server named Board on port 5000
            // gives "Board [5000]".
            Parent.Text = m_zServerSet.Name + " [" + m_zServerSet.Port + "]";
        }

        public void StartServer()
        {
            if( Connected )
            {
                return;
            }

            m_zStatusServer = new StatusServer( m_zServerSet );
            if( m_zStatusServer.Start() )
            {
                Logger.AddLogLine( "Server [" + m_zServerSet.Name + "] started on port " + m_zServerSet.Port );
            }
            else
            {
                // A server that failed to listen is dropped, so Connected stays false and Start
                // can be tried again.
                m_zStatusServer = null;
            }

            UpdateControls();
            StatusBoardUI.UpdateState();
        }

        public void ShutdownServer()
        {
            if( null != m_zStatusServer )
            {
                m_zStatusServer.Shutdown();
                m_zStatusServer = null;
                Logger.AddLogLine( "Server [" + m_zServerSet.Name + "] stopped" );
            }

            // Saves the set even when no server was running.
            m_zServerSet.Serialize( m_sFile );
            UpdateControls();
            StatusBoardUI.UpdateState();
        }

        private void UpdateControls()
        {
            // Start and stop may be reached from another thread, but the label and button may only
            // be changed on the UI thread, so the call is run again there.
            if( InvokeRequired )
            {
                Invoke( new NoParameterDelegate( UpdateControls ) );
                return;
            }

            lblState.Text       = Connected ? "Running" : "Stopped";
            btnStartStop.Text   = Connected ? STR_STOP : STR_START;
        }

        private void btnStartStop_Click( object sender, EventArgs e )
        {
            if( Connected )
            {
                ShutdownServer();
            }
            else
            {
                StartServer();
            }
        }

        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.lblState = new Label();
            this.btnStartStop = new Button();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.Anchor = ( (AnchorStyles)( ( ( AnchorStyles.Top | AnchorStyles.Left ) | AnchorStyles.Right ) ) );
            this.lblInfo.Location = new Point( 8, 8 );
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new Size( 500, 100 );
            this.lblInfo.TabIndex = 0;
            // 
            // lblState
            // 
            this.lblState.Location = new Point( 8, 116 );
            this.lblState.Name = "lblState";
            this.lblState.Size = new Size( 100, 23 );
            this.lblState.TabIndex = 1;
            this.lblState.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // btnStartStop
            // 
            this.btnStartStop.Location = new Point( 114, 116 );
            this.btnStartStop.Name = "btnStartStop";
            this.btnStartStop.Size = new Size( 99, 23 );
            this.btnStartStop.TabIndex = 2;
            this.btnStartStop.UseVisualStyleBackColor = true;
            this.btnStartStop.Click += new EventHandler( this.btnStartStop_Click );
            // 
            // StatusServerControl
            // 
            this.AutoScaleDimensions = new SizeF( 6F, 13F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add( this.lblInfo );
            this.Controls.Add( this.lblState );
            this.Controls.Add( this.btnStartStop );
            this.Name = "StatusServerControl";
            this.Size = new Size( 628, 346 );
            this.ResumeLayout( false );
        }
    }
}
