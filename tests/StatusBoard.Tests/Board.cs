using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Support.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StatusBoard.Tests
{
    /// <summary>
    /// Removes the files that the boards left beside the program once the job tests are done.
    /// </summary>
    public sealed class BoardFiles : IDisposable
    {
        public void Dispose()
        {
            Board.Clean();
        }
    }

    /// <summary>
    /// A StatusBoardUI running on a UI thread of its own, as Program.Main runs it, driven through
    /// its menus, buttons and dialogs. Dispose leaves it through File > Exit.
    /// </summary>
    sealed class Board : IDisposable
    {
        private Thread m_zThread;

        public StatusBoardUI Form { get; private set; }

        public Board() : this( true ) {}

        /// <param name="bClean">false keeps the files beside the program, as a restart does</param>
        public Board( bool bClean )
        {
            if( bClean )
            {
                Clean();
            }
            SetStatic( typeof( ClientInfoSet ), "s_zInstance", null );
            SetStatic( typeof( StatusBoardUI ), "s_bRun", true );

            ManualResetEvent zReady = new ManualResetEvent( false );
            m_zThread = new Thread( () =>
            {
                Form = new StatusBoardUI();
                Form.Shown += ( s, e ) => zReady.Set();
                Application.Run( Form );
            } );
            m_zThread.SetApartmentState( ApartmentState.STA );
            m_zThread.IsBackground = true;
            m_zThread.Start();
            Assert.True( zReady.WaitOne( 30000 ), "the board did not start" );
        }

        /// <summary>
        /// Beside the program: under dotnet test, the test host's folder.
        /// </summary>
        public static string Dir { get { return Application.StartupPath; } }

        public static void Clean()
        {
            foreach( string sFile in Directory.GetFiles( Dir, "*.server.xml" ) )
            {
                File.Delete( sFile );
            }
            File.Delete( Path.Combine( Dir, "ClientInfoSet.xml" ) );
            File.Delete( Path.Combine( Dir, "StatusBoard.ini" ) );
        }

        public void Dispose()
        {
            if( m_zThread.IsAlive )
            {
                Menu( "exit" );
                if( !m_zThread.Join( 30000 ) )
                {
                    // no throw here: it would hide the failure that left a dialog open
                    if( Form.IsHandleCreated )
                    {
                        Post( () => Application.ExitThread() );
                    }
                    m_zThread.Join( 5000 );
                }
            }
            // lines and state reports of the closing links are dropped until the next board
            Logger.InitLogger( null, false );
            Thread.Sleep( 1000 );
            SetStatic( typeof( StatusBoardUI ), "s_bRun", true );
        }

        public bool Running { get { return m_zThread.IsAlive; } }

        public T Do<T>( Func<T> zFunc )
        {
            return (T)Form.Invoke( zFunc );
        }

        public void Do( Action zAction )
        {
            Form.Invoke( zAction );
        }

        /// <summary>
        /// Runs on the UI thread without waiting, for what opens a modal dialog.
        /// </summary>
        public void Post( Action zAction )
        {
            Form.BeginInvoke( zAction );
        }

        public void WaitFor( Func<bool> zCondition, string sWhat, int nSeconds = 20 )
        {
            DateTime zEnd = DateTime.Now.AddSeconds( nSeconds );
            while( !Do( zCondition ) )
            {
                if( DateTime.Now > zEnd )
                {
                    throw new Xunit.Sdk.XunitException( "timed out waiting for " + sWhat );
                }
                Thread.Sleep( 50 );
            }
        }

        #region reflection
        public static object Get( object zObject, string sName )
        {
            for( Type zType = zObject.GetType(); null != zType; zType = zType.BaseType )
            {
                FieldInfo zField = zType.GetField( sName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public );
                if( null != zField )
                {
                    return zField.GetValue( zObject );
                }
            }
            throw new ArgumentException( sName );
        }

        public static object Call( object zObject, string sName, params object[] arrayArgs )
        {
            return zObject.GetType().GetMethod( sName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public ).Invoke( zObject, arrayArgs );
        }

        public static void SetStatic( Type zType, string sName, object zValue )
        {
            zType.GetField( sName, BindingFlags.Static | BindingFlags.NonPublic ).SetValue( null, zValue );
        }
        #endregion

        #region ui
        public void Menu( string sItem )
        {
            Post( () => Call( Form, sItem + "ToolStripMenuItem_Click", null, EventArgs.Empty ) );
        }

        public void Click( object zControl, string sHandler )
        {
            Post( () => Call( zControl, sHandler, null, EventArgs.Empty ) );
        }

        public static IEnumerable<Control> All( Control zParent )
        {
            foreach( Control zChild in zParent.Controls )
            {
                yield return zChild;
                foreach( Control zGrandChild in All( zChild ) )
                {
                    yield return zGrandChild;
                }
            }
        }

        public Form Dialog( string sTitle )
        {
            Form zDialog = null;
            WaitFor( () => null != ( zDialog = Application.OpenForms.Cast<Form>().FirstOrDefault( zForm => zForm.Visible && zForm.Text == sTitle ) ), "dialog " + sTitle );
            // Mono shows the window before its modal loop runs; a dialog closed in between keeps
            // that loop running for good
            Thread.Sleep( 300 );
            return zDialog;
        }

        /// <summary>
        /// Fills the input that stands right of the label.
        /// </summary>
        public void Set( Control zParent, string sLabel, object zValue )
        {
            Do( () =>
            {
                Control zLabel = All( zParent ).First( zControl => zControl is Label && zControl.Text == sLabel );
                Control zInput = All( zLabel.Parent ).First( zControl => !( zControl is Label ) && zControl.Top == zLabel.Top && zControl.Left > zLabel.Left );
                if( zInput is CheckBox )
                {
                    ( (CheckBox)zInput ).Checked = (bool)zValue;
                }
                else if( zInput is NumericUpDown )
                {
                    ( (NumericUpDown)zInput ).Value = Convert.ToDecimal( zValue );
                }
                else if( zInput is ComboBox )
                {
                    ( (ComboBox)zInput ).SelectedItem = zValue;
                }
                else
                {
                    zInput.Text = (string)zValue;
                }
            } );
        }

        public void Press( Control zParent, string sText )
        {
            Button zFound = null;
            // a message box places its buttons after it shows
            WaitFor( () => null != ( zFound = All( zParent ).OfType<Button>().FirstOrDefault( zButton => zButton.Text.Replace( "&", "" ) == sText ) ), "button " + sText );
            // OnClick rather than PerformClick, which does nothing on a tab that is not in front
            Post( () => Call( zFound, "OnClick", EventArgs.Empty ) );
        }

        public string Text( Control zParent )
        {
            return Do( () => string.Join( "\n", All( zParent ).Select( zControl => zControl.Text ) ) );
        }

        public string[] Log
        {
            get { return Do( () => ( (ListBox)Get( Form, "listBoxLogger" ) ).Items.Cast<string>().ToArray() ); }
        }

        public TabControl Tabs
        {
            get { return (TabControl)Get( Form, "tabControl" ); }
        }

        public List<T> Pages<T>()
        {
            return Do( () => Tabs.TabPages.Cast<TabPage>().Select( zPage => zPage.Tag ).OfType<T>().ToList() );
        }
        #endregion

        #region jobs
        public static int FreePort()
        {
            TcpListener zListener = new TcpListener( IPAddress.Loopback, 0 );
            zListener.Start();
            int nPort = ( (IPEndPoint)zListener.LocalEndpoint ).Port;
            zListener.Stop();
            return nPort;
        }

        /// <summary>
        /// File > New...; returns the new server tab.
        /// </summary>
        public StatusServerControl NewServer( string sName, int nPort, bool bChat, bool bAutoStart = true, bool bConnectClient = false, string sConnectPassword = "", string sEditPassword = "" )
        {
            int nCount = Pages<StatusServerControl>().Count;
            Menu( "new" );
            Form zDialog = Dialog( "Create New Server" );
            Set( zDialog, "Name", sName );
            Set( zDialog, "Connection Password", sConnectPassword );
            Set( zDialog, "Edit Password", sEditPassword );
            Set( zDialog, "Port", nPort );
            Set( zDialog, "Enable Chat", bChat );
            Set( zDialog, "Auto Start", bAutoStart );
            Set( zDialog, "Connect Client Automatically", bConnectClient );
            Answer( zDialog, "OK" );
            WaitFor( () => Pages<StatusServerControl>().Count > nCount, "the server tab" );
            return Pages<StatusServerControl>()[ 0 ];
        }

        /// <summary>
        /// File > Connect...; returns the new client tab.
        /// </summary>
        public StatusClientControl Connect( string sAddress, int nPort )
        {
            int nCount = Pages<StatusClientControl>().Count;
            Menu( "connect" );
            Form zDialog = Dialog( "New Connection" );
            Set( zDialog, "IP Address or Domain Name", sAddress );
            Set( zDialog, "Port", nPort );
            Answer( zDialog, "OK" );
            WaitFor( () => Pages<StatusClientControl>().Count > nCount, "the client tab" );
            return Pages<StatusClientControl>().Last();
        }

        /// <summary>
        /// A new server with two clients connected to it through File > Connect...
        /// </summary>
        public StatusClientControl[] TwoClients( string sName, bool bChat, out int nPort )
        {
            nPort = FreePort();
            NewServer( sName, nPort, bChat );
            StatusClientControl[] arrayClients = { Connect( "127.0.0.1", nPort ), Connect( "127.0.0.1", nPort ) };
            WaitConnected( arrayClients[ 0 ] );
            WaitConnected( arrayClients[ 1 ] );
            return arrayClients;
        }

        public ConnectionState State( StatusClientControl zClient )
        {
            return Do( () => (ConnectionState)Get( zClient, "m_eLastState" ) );
        }

        public void WaitConnected( StatusClientControl zClient )
        {
            WaitFor( () => ConnectionState.Connected == (ConnectionState)Get( zClient, "m_eLastState" ), "the connection" );
            // the first field set has come
            WaitFor( () => null != Get( zClient, "m_dictionaryIdStatusFieldControls" ), "the fields" );
        }

        public List<StatusField> Fields( StatusClientControl zClient )
        {
            return Do( () => ( (List<StatusFieldControl>)Get( zClient, "m_listStatusFieldControls" ) ).Select( zRow => zRow.StatusField ).ToList() );
        }

        public StatusFieldControl Row( StatusClientControl zClient, string sDescription )
        {
            return Do( () => ( (List<StatusFieldControl>)Get( zClient, "m_listStatusFieldControls" ) ).First( zRow => zRow.StatusField.Description == sDescription ) );
        }

        /// <summary>
        /// Add Item with the field editor.
        /// </summary>
        public void AddItem( StatusClientControl zClient, string sDescription, FieldType eType, string sOptions, string sValue )
        {
            Click( zClient, "btnAddItem_Click" );
            Edit( sDescription, eType, sOptions, sValue, "OK" );
        }

        public void Edit( string sDescription, FieldType eType, string sOptions, string sValue, string sButton )
        {
            Form zEditor = Dialog( "Status Field" );
            Set( zEditor, "Description:", sDescription );
            Set( zEditor, "Type:", eType );
            Set( zEditor, "Options:", sOptions );
            Set( zEditor, "Value:", sValue );
            Answer( zEditor, sButton );
        }

        public void Answer( string sTitle, string sButton )
        {
            Answer( Dialog( sTitle ), sButton );
        }

        /// <summary>
        /// Presses the dialog's button and waits for it to close.
        /// </summary>
        public void Answer( Form zDialog, string sButton )
        {
            Press( zDialog, sButton );
            WaitFor( () => !Application.OpenForms.Cast<Form>().Contains( zDialog ), zDialog.Text + " to close" );
            // the modal loop unwinds after the window goes; a quit posted before would end that
            // loop instead of the board's
            Thread.Sleep( 300 );
        }
        #endregion
    }
}
