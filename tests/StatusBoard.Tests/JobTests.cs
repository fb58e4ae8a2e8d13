/*
 * Each test builds a Board, which starts with the files beside the program deleted unless it is
 * given false. The test drives the running program through Board's menus, dialogs and reflection
 * helpers, then asserts on two things: control and field state read on the UI thread, and the
 * files the program writes beside itself. Ports come from FreePort, so servers do not collide
 * across tests. The BoardFiles fixture deletes the files again after the class.
 * Exit_ShutsEverythingDownAndSavesTheWindow disposes its board itself, because disposing is what
 * it tests. ListViewAssist_MovesAddsAndResizesColumns needs no board.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Support.IO;
using Support.UI;
using Xunit;

namespace StatusBoard.Tests
{
    /// <summary>
    /// One test a job of JOBS.md, each run as a user runs it: through the menus, buttons and
    /// dialogs of a running board.
    /// </summary>
    public class JobTests : IClassFixture<BoardFiles>
    {
        [Fact]
        public void Start_RestoresWindowServersAndConnections()
        {
            // Clean runs here, because the Board below is built with false and so keeps whatever
            // this test writes.
            Board.Clean();
            int nPort = Board.FreePort();
            // Only this set is built with true as its last argument, and exactly one of the two
            // restored servers is expected to be listening.
            ServerStatusFieldSet zSet = new ServerStatusFieldSet( nPort, "Saved", "", "", false, true );
            zSet.AddNewStatusItem( new StatusField( -1, "Build", "green", new string[ 0 ], FieldType.TextBox ) );
            // a check box made without options
            zSet.AddNewStatusItem( new StatusField { Description = "Lamp", Value = "False" } );
            // Any file matching *.server.xml is restored as a server tab, which is why both files
            // use that suffix.
            zSet.Serialize( Path.Combine( Board.Dir, "a.server.xml" ) );
            new ServerStatusFieldSet( Board.FreePort(), "Idle", "", "", false, false ).Serialize( Path.Combine( Board.Dir, "b.server.xml" ) );
            // This drops any ClientInfoSet left in memory by an earlier board, so the client added
            // next is the only one.
            Board.SetStatic( typeof( ClientInfoSet ), "s_zInstance", null );
            ClientInfoSet.Instance.AddClientInfo( new ClientInfo( "127.0.0.1", nPort ) );
            // The window line is x;y;width;height;state, and the assert below expects exactly 100,
            // 120, 800 and 600 back.
            File.WriteAllText( Path.Combine( Board.Dir, "StatusBoard.ini" ), "StatusBoardUI=100;120;800;600;Normal" );

            using( Board zBoard = new Board( false ) )
            {
                Assert.Equal( new Rectangle( 100, 120, 800, 600 ), zBoard.Do( () => zBoard.Form.Bounds ) );
                Assert.Equal( new[] { "&File", "&Edit", "Help" }, zBoard.Do( () => zBoard.Form.MainMenuStrip.Items.Cast<ToolStripItem>().Select( zItem => zItem.Text ).ToArray() ) );
                List<StatusServerControl> listServers = zBoard.Pages<StatusServerControl>();
                Assert.Equal( 2, listServers.Count );
                // Only one of the two restored servers is expected to be listening.
                Assert.Equal( 1, listServers.Count( zServer => zServer.Connected ) );
                StatusClientControl zClient = zBoard.Pages<StatusClientControl>().Single();
                zBoard.WaitConnected( zClient );
                // Both saved fields, Build and Lamp, must reach the restored client.
                zBoard.WaitFor( () => 2 == zBoard.Fields( zClient ).Count, "the saved fields" );
                Assert.Equal( "green", zBoard.Fields( zClient )[ 0 ].Value );
            }
        }

        [Fact]
        public void New_CreatesListeningServerSavedToFileAndConnectedClient()
        {
            using( Board zBoard = new Board() )
            {
                int nPort = Board.FreePort();
                // The arguments turn on chat, auto start and the automatic client, so both a
                // listening server and a client tab are expected.
                StatusServerControl zServer = zBoard.NewServer( "Ops", nPort, true, true, true );

                Assert.True( zServer.Connected );
                // The tab title is the name and the port in brackets, for example "Ops [50123]".
                Assert.Equal( "Ops [" + nPort + "]", zBoard.Do( () => zServer.Parent.Text ) );
                string sFile = Directory.GetFiles( Board.Dir, "*.server.xml" ).Single();
                ServerStatusFieldSet zSaved = ServerStatusFieldSet.Deserialize( sFile );
                Assert.Equal( "Ops", zSaved.Name );
                Assert.True( zSaved.ChatEnabled );
                StatusClientControl zClient = zBoard.Pages<StatusClientControl>().Single();
                zBoard.WaitConnected( zClient );
                // The automatic client is also stored in ClientInfoSet, with the server's port.
                Assert.Equal( nPort, ClientInfoSet.Instance.ClientInfos.Single().Port );
            }
        }

        [Fact]
        public void ServerTab_StartsStopsAndKeepsItsFile()
        {
            using( Board zBoard = new Board() )
            {
                int nPort = Board.FreePort();
                // With auto start off, the server tab exists but is not listening until Start is
                // pressed.
                StatusServerControl zServer = zBoard.NewServer( "Manual", nPort, false, false );
                Assert.False( zServer.Connected );

                zBoard.Press( zServer, "Start" );
                zBoard.WaitFor( () => zServer.Connected, "the server to start" );
                StatusClientControl zClient = zBoard.Connect( "127.0.0.1", nPort );
                zBoard.WaitConnected( zClient );
                zBoard.AddItem( zClient, "Deploy", FieldType.TextBox, "", "done" );
                zBoard.WaitFor( () => 1 == zBoard.Fields( zClient ).Count, "the field" );

                zBoard.Press( zServer, "Stop" );
                zBoard.WaitFor( () => !zServer.Connected, "the server to stop" );
                // The file is read after Stop, so it must hold the value that was added while the
                // server ran.
                ServerStatusFieldSet zSaved = ServerStatusFieldSet.Deserialize( Directory.GetFiles( Board.Dir, "*.server.xml" ).Single() );
                Assert.Equal( "done", zSaved.Fields.Single().Value );
                Assert.False( zSaved.AutoStart );
                // A server that stops leaves the client in plain Disconnected, unlike the
                // DisconnectedByRequest state in the connection test.
                zBoard.WaitFor( () => ConnectionState.Disconnected == zBoard.State( zClient ), "the client to drop" );
            }
        }

        [Fact]
        public void Connect_UnknownHostIsLoggedAndSaved()
        {
            using( Board zBoard = new Board() )
            {
                // Names under .invalid never resolve, so the lookup is sure to fail.
                StatusClientControl zClient = zBoard.Connect( "no.such.host.invalid", 1067 );

                zBoard.WaitFor( () => zBoard.Log.Any( sLine => sLine.Contains( "Invalid IP Adress and/or DNS name specified! [no.such.host.invalid]" ) ), "the log line" );
                // The failed address is still kept, both in memory and in ClientInfoSet.xml.
                Assert.Equal( "no.such.host.invalid", ClientInfoSet.Instance.ClientInfos.Single().IPAddress );
                Assert.Contains( "no.such.host.invalid", File.ReadAllText( Path.Combine( Board.Dir, "ClientInfoSet.xml" ) ) );
            }
        }

        [Fact]
        public void Passwords_ConnectPasswordIsReadOnlyAndWrongOneIsRefused()
        {
            using( Board zBoard = new Board() )
            {
                int nPort = Board.FreePort();
                // "c" is the connection password and "e" the edit password.
                zBoard.NewServer( "Locked", nPort, false, true, false, "c", "e" );

                StatusClientControl zReader = zBoard.Connect( "127.0.0.1", nPort );
                zBoard.WaitFor( () => zBoard.Text( zReader.MainPanel ).Contains( "Password(required)" ), "the password query" );
                // Knowing only the connection password admits the client, but the two asserts
                // below expect its panel and Add Item to stay disabled.
                zBoard.Set( zReader.MainPanel, "Password(required)", "c" );
                zBoard.Press( zReader.MainPanel, "OK" );
                zBoard.WaitConnected( zReader );
                Assert.False( zBoard.Do( () => zReader.MainPanel.Enabled ) );
                Assert.False( zBoard.Do( () => ( (Button)Board.Get( zReader, "btnAddItem" ) ).Enabled ) );

                StatusClientControl zStranger = zBoard.Connect( "127.0.0.1", nPort );
                zBoard.WaitFor( () => zBoard.Text( zStranger.MainPanel ).Contains( "Password(required)" ), "the password query" );
                // A wrong password must end in the refusal text rather than a connection.
                zBoard.Set( zStranger.MainPanel, "Password(required)", "x" );
                zBoard.Press( zStranger.MainPanel, "OK" );
                zBoard.WaitFor( () => zBoard.Text( zStranger.MainPanel ).Contains( "Invalid password specified or server timeout expired!" ), "the refusal" );
                Assert.NotEqual( ConnectionState.Connected, zBoard.State( zStranger ) );
            }
        }

        [Fact]
        public void StatusFields_AreSharedWithEveryClient()
        {
            using( Board zBoard = new Board() )
            {
                int nPort;
                StatusClientControl[] arrayClients = zBoard.TwoClients( "Fields", true, out nPort );
                StatusClientControl zA = arrayClients[ 0 ], zB = arrayClients[ 1 ];
                // This renders a client's fields as "Description=Value" in order and joined by
                // commas, for example "Lamp=Off,Stage=dev,Note=x".
                Func<StatusClientControl, string> Values = zClient => string.Join( ",", zBoard.Fields( zClient ).Select( zField => zField.Description + "=" + zField.Value ) );

                // Options are given one per line, separated by "\r\n".
                zBoard.AddItem( zA, "Lamp", FieldType.CheckBox, "On\r\nOff", "Off" );
                zBoard.AddItem( zA, "Stage", FieldType.PullDownList, "dev\r\nprod", "dev" );
                zBoard.AddItem( zA, "Note", FieldType.TextBox, "", "x" );
                // The fields are added through A, but the check is made on B, so this proves the
                // server passed them on.
                zBoard.WaitFor( () => "Lamp=Off,Stage=dev,Note=x" == Values( zB ), "the adds" );
                Assert.StartsWith( "Updated: ", zBoard.Do( () => ( (Label)Board.Get( zBoard.Row( zB, "Lamp" ), "lblDateTime" ) ).Text ) );

                // in place: check box, pull-down selection, text box on Enter
                zBoard.Do( () => ( (CheckBox)Board.Get( zBoard.Row( zB, "Lamp" ), "checkValue" ) ).Checked = true );
                zBoard.Do( () => ( (ComboBox)Board.Get( zBoard.Row( zB, "Stage" ), "comboValue" ) ).SelectedIndex = 1 );
                zBoard.Do( () =>
                {
                    StatusFieldControl zRow = zBoard.Row( zB, "Note" );
                    TextBox zText = (TextBox)Board.Get( zRow, "txtValue" );
                    zText.Text = "y";
                    // A text box row commits only when Enter arrives, so the test calls the key
                    // handler with '\r'.
                    zRow.txtValue_KeyPress( zText, new KeyPressEventArgs( '\r' ) );
                } );
                // The changes are made on B and checked on A, so they must travel back the other
                // way.
                zBoard.WaitFor( () => "Lamp=On,Stage=prod,Note=y" == Values( zA ), "the changes in place" );

                // the editor: OK replaces the field, Add adds the edited copy
                zBoard.Click( zBoard.Row( zA, "Note" ), "btnEdit_Click" );
                // OK turns Note into a ComboBox with the value b.
                zBoard.Edit( "Note", FieldType.ComboBox, "a\r\nb", "b", "OK" );
                zBoard.Click( zBoard.Row( zA, "Note" ), "btnEdit_Click" );
                // Add keeps Note as it was and adds the edited copy under the new name.
                zBoard.Edit( "Copy", FieldType.TextBox, "", "z", "Add" );
                zBoard.WaitFor( () => "Lamp=On,Stage=prod,Note=b,Copy=z" == Values( zB ), "the edit and the copy" );

                // Moving Lamp down one place gives the order Stage, Lamp, Note, Copy.
                zBoard.Post( () => zBoard.Row( zA, "Lamp" ).btnUpDown_Click( Board.Get( zBoard.Row( zA, "Lamp" ), "btnDown" ), EventArgs.Empty ) );
                zBoard.WaitFor( () => Values( zB ).StartsWith( "Stage=prod,Lamp=On," ), "the move" );

                zBoard.Click( zA, "btnRemoveItems_Click" );
                Form zRemove = zBoard.Dialog( "Remove Items" );
                // Ticks the check box beside the Copy label in the remove dialog.
                zBoard.Set( zRemove, "Copy", true );
                zBoard.Answer( zRemove, "OK" );
                zBoard.WaitFor( () => "Stage=prod,Lamp=On,Note=b" == Values( zB ), "the removal" );

                zBoard.Click( zA, "btnReset_Click" );
                zBoard.Answer( "Reset All", "Yes" );
                // Reset puts each field back to its first option or to empty: Stage to dev, Lamp
                // to Off, Note to nothing.
                zBoard.WaitFor( () => "Stage=dev,Lamp=Off,Note=" == Values( zB ), "the reset" );
                // The check box shows its value as its own text.
                Assert.Equal( "Off", zBoard.Do( () => ( (CheckBox)Board.Get( zBoard.Row( zB, "Lamp" ), "checkValue" ) ).Text ) );
            }
        }

        [Fact]
        public void Chat_ReachesOtherClientsAndLateJoiners()
        {
            using( Board zBoard = new Board() )
            {
                int nPort;
                StatusClientControl[] arrayClients = zBoard.TwoClients( "Talk", true, out nPort );
                StatusClientControl zA = arrayClients[ 0 ], zB = arrayClients[ 1 ];

                // The message holds braces, a backslash and a non-ASCII letter, the characters RTF
                // needs escaped, and it must arrive unchanged.
                zBoard.Do( () =>
                {
                    ( (TextBox)Board.Get( zA, "txtName" ) ).Text = "alice";
                    ( (TextBox)Board.Get( zA, "txtChat" ) ).Text = "see {x} \\ café";
                } );
                zBoard.Click( zA, "btnSend_Click" );
                Func<StatusClientControl, string> Chat = zClient => ( (RichTextBox)Board.Get( zClient, "richTextChatLog" ) ).Text;
                zBoard.WaitFor( () => Chat( zB ).Contains( "alice: see {x} \\ café" ), "the message" );

                // A client that joins after the message is expected to get the chat history.
                StatusClientControl zLate = zBoard.Connect( "127.0.0.1", nPort );
                zBoard.WaitFor( () => Chat( zLate ).Contains( "alice: see {x} \\ café" ), "the chat log" );

                zBoard.Click( zA, "clearChatToolStripMenuItem_Click" );
                zBoard.WaitFor( () => "" == Chat( zA ), "Clear Chat" );

                // a field arrives while the UI thread is about to send chat, which takes the same lock
                zBoard.Post( () =>
                {
                    // This keeps the UI thread busy for a second before the send, so the field
                    // request below arrives in the middle of it.
                    Thread.Sleep( 1000 );
                    ( (TextBox)Board.Get( zA, "txtChat" ) ).Text = "busy";
                    Board.Call( zA, "btnSend_Click", null, EventArgs.Empty );
                } );
                // This gives the posted action time to start its sleep before the request is made.
                Thread.Sleep( 200 );
                zB.UIClient.RequestAddItem( new StatusField( -1, "Raced", "", null, FieldType.TextBox ) );
                // A no-op posted to the UI thread must run within 10 s. If it times out, the UI
                // thread is stuck waiting.
                Assert.True( zBoard.Form.BeginInvoke( new Action( () => {} ) ).AsyncWaitHandle.WaitOne( 10000 ), "the UI thread is stuck" );
                // Both the chat and the raced field must still arrive.
                zBoard.WaitFor( () => Chat( zB ).Contains( "alice: busy" ) && 1 == zBoard.Fields( zA ).Count, "the chat and the field" );
            }
        }

        [Fact]
        public void Peers_ListsConnectedClientsInTheLog()
        {
            using( Board zBoard = new Board() )
            {
                int nPort;
                StatusClientControl[] arrayClients = zBoard.TwoClients( "Crowd", false, out nPort );
                StatusClientControl zA = arrayClients[ 0 ], zB = arrayClients[ 1 ];

                zBoard.Click( zA, "btnPeers_Click" );
                zBoard.WaitFor( () => zBoard.Log.Any( sLine => sLine.EndsWith( "-- Current Peers --" ) ), "the peers" );
                zBoard.WaitFor( () => 2 == zBoard.Log.SkipWhile( sLine => !sLine.EndsWith( "-- Current Peers --" ) ).Count( sLine => sLine.Contains( "[127.0.0.1]" ) ), "both peers" );
            }
        }

        [Fact]
        public void Popup_ShowsChangesBoldAndHidesAfterTimeoutUnlessStatic()
        {
            using( Board zBoard = new Board() )
            {
                // The timeout is set before the clients connect, and the sleep below waits past
                // its 5 s.
                ClientInfoSet.Instance.PopupTimeout = 5;
                int nPort;
                StatusClientControl[] arrayClients = zBoard.TwoClients( "Pop", true, out nPort );
                StatusClientControl zA = arrayClients[ 0 ], zB = arrayClients[ 1 ];
                // The two checks are set on A, so only A's popup is under test.
                zBoard.Do( () => ( (CheckBox)Board.Get( zA, "checkChatInPopup" ) ).Checked = true );
                zBoard.Do( () => ( (CheckBox)Board.Get( zA, "checkStaticPopup" ) ).Checked = true );

                zBoard.AddItem( zB, "First", FieldType.TextBox, "", "1" );
                zBoard.AddItem( zB, "Second", FieldType.TextBox, "", "2" );
                zBoard.Do( () =>
                {
                    ( (TextBox)Board.Get( zB, "txtName" ) ).Text = "bob";
                    ( (TextBox)Board.Get( zB, "txtChat" ) ).Text = "hello";
                } );
                zBoard.Click( zB, "btnSend_Click" );
                // The popup is read through reflection even while hidden, because Visible is one
                // of the things under test.
                Form zPopup = (Form)Board.Get( zA, "m_zStatusPopup" );
                RichTextBox zText = (RichTextBox)Board.Get( zPopup, "richTextStatus" );
                zBoard.WaitFor( () => zPopup.Visible && zText.Text.Contains( "[Second] 2" ) && zText.Text.Contains( "bob: hello" ), "the popup" );
                // The selection and SelectionFont belong to the RichTextBox, so Bold is only ever
                // called inside Do, on the UI thread.
                Func<string, bool> Bold = sWhat => { zText.Select( zText.Text.IndexOf( sWhat ), sWhat.Length ); return zText.SelectionFont.Bold; };
                // Only the most recent change, Second, is expected in bold.
                Assert.True( zBoard.Do( () => Bold( "[Second] 2" ) ) );
                Assert.False( zBoard.Do( () => Bold( "[First] 1" ) ) );

                // Six seconds is past the 5 s timeout set above.
                Thread.Sleep( 6000 );
                Assert.True( zBoard.Do( () => zPopup.Visible ), "a static popup stays" );
                zBoard.Do( () => ( (CheckBox)Board.Get( zA, "checkStaticPopup" ) ).Checked = false );
                // Once Static is unticked, the popup must hide within 10 s.
                zBoard.WaitFor( () => !zPopup.Visible, "the popup to hide", 10 );
            }
        }

        [Fact]
        public void Preferences_AreSavedAndRowsFollowThem()
        {
            using( Board zBoard = new Board() )
            {
                zBoard.Menu( "preferences" );
                Form zDialog = zBoard.Dialog( "Preferences" );
                // These labels carry a trailing colon, so Set must be given the exact text.
                zBoard.Set( zDialog, "Popup Timeout:", 7 );
                zBoard.Set( zDialog, "Number of Chat Messages in Popup:", 3 );
                zBoard.Set( zDialog, "Show Updated as Time Since:", true );
                zBoard.Answer( zDialog, "OK" );
                string sPath = Path.Combine( Board.Dir, "ClientInfoSet.xml" );
                // The file appears only once the dialog's OK has been handled, hence the wait.
                zBoard.WaitFor( () => File.Exists( sPath ), "the saved preferences" );
                string sFile = File.ReadAllText( sPath );
                Assert.Contains( "<PopupTimeout>7</PopupTimeout>", sFile );
                Assert.Contains( "<PopupChatMessageLimit>3</PopupChatMessageLimit>", sFile );
                Assert.Contains( "<ShowUpdatedAsTimeSince>true</ShowUpdatedAsTimeSince>", sFile );

                int nPort = Board.FreePort();
                zBoard.NewServer( "Since", nPort, false, true, true );
                StatusClientControl zClient = zBoard.Pages<StatusClientControl>().Single();
                zBoard.WaitConnected( zClient );
                zBoard.AddItem( zClient, "Age", FieldType.TextBox, "", "" );
                zBoard.WaitFor( () => 1 == zBoard.Fields( zClient ).Count, "the field" );
                // The Time Since setting took effect: a field just added reads as zero hours and
                // minutes old.
                Assert.Equal( "0 hours 0 minutes ago", zBoard.Do( () => ( (Label)Board.Get( zBoard.Row( zClient, "Age" ), "lblDateTime" ) ).Text ) );
            }
        }

        [Fact]
        public void ConnectionControl_DisconnectReconnectCountdownAndRemove()
        {
            using( Board zBoard = new Board() )
            {
                int nPort = Board.FreePort();
                StatusServerControl zServer = zBoard.NewServer( "Link", nPort, false );
                StatusClientControl zClient = zBoard.Connect( "127.0.0.1", nPort );
                zBoard.WaitConnected( zClient );
                // The countdown label's visibility shows whether an automatic reconnect is
                // pending.
                Label zCountdown = (Label)Board.Get( zClient, "lblReconnectTime" );

                zBoard.Press( zClient, "Disconnect" );
                zBoard.WaitFor( () => !zClient.Connected, "the disconnect" );
                // This gives a countdown time to show, so the assert below can prove that none
                // starts.
                Thread.Sleep( 500 );
                Assert.Equal( ConnectionState.DisconnectedByRequest, zBoard.State( zClient ) );
                Assert.False( zBoard.Do( () => zCountdown.Visible ), "no reconnect after a requested disconnect" );

                zBoard.Press( zClient, "Connect" );
                zBoard.WaitConnected( zClient );
                zBoard.Press( zServer, "Stop" );
                zBoard.WaitFor( () => zCountdown.Visible, "the reconnect countdown" );
                zBoard.Press( zServer, "Start" );
                // the countdown runs 20 seconds
                zBoard.WaitFor( () => ConnectionState.Connected == zBoard.State( zClient ), "the reconnect", 40 );

                // the server's end drops without a word
                foreach( Socket zSocket in ( (Dictionary<StatusServerResponse, Socket>)Board.Get( Board.Get( zServer, "m_zStatusServer" ), "m_dictionaryResponses" ) ).Values )
                {
                    // The sockets are closed from the server's side while the server keeps
                    // running, so the client sees only a dropped link.
                    zSocket.Shutdown( SocketShutdown.Both );
                }
                zBoard.WaitFor( () => zCountdown.Visible, "the countdown after a dropped link" );

                zBoard.Press( zClient, "Remove Connection" );
                zBoard.Answer( "Remove Connection?", "Yes" );
                zBoard.WaitFor( () => 0 == zBoard.Pages<StatusClientControl>().Count, "the tab to go" );
                // Removing the tab also removes the connection from ClientInfoSet.
                Assert.Empty( ClientInfoSet.Instance.ClientInfos );
            }
        }

        [Fact]
        public void LogPane_ShowsScrollsCopiesAndClears()
        {
            using( Board zBoard = new Board() )
            {
                // Three hundred 'w' characters make the line far wider than the list, and END
                // marks its end.
                string sLong = new string( 'w', 300 ) + "END";
                Logger.AddLogLines( new[] { "first", sLong } );
                ListBox zList = (ListBox)Board.Get( zBoard.Form, "listBoxLogger" );
                // The item is looked up by its ending, because the list may add text before the
                // logged line.
                string sItem = zBoard.Log.Single( sLine => sLine.EndsWith( "END" ) );
                float fCharWidth = (float)Board.Get( zBoard.Form, "m_fCharWidth" );
                // The extent must cover the whole item. For example, at 7.0 px per character, a
                // 320-character item needs at least 2240 px.
                Assert.True( zBoard.Do( () => zList.HorizontalExtent ) >= (int)( fCharWidth * sItem.Length ), "the whole line scrolls into view" );

                zBoard.Menu( "copyAllToClipboard" );
                // Clipboard calls need an STA thread, and WaitFor runs its condition on the
                // board's STA UI thread.
                zBoard.WaitFor( () => Clipboard.GetText().Contains( sLong ), "Copy All" );
                Assert.Contains( "first", zBoard.Do( () => Clipboard.GetText() ) );
                zBoard.Do( () => zList.SetSelected( 0, true ) );
                zBoard.Menu( "copySelectedToClipboard" );
                zBoard.WaitFor( () => !Clipboard.GetText().Contains( sLong ), "Copy Selected" );
                // Only item 0, "first", was selected, so the long line must be gone from the
                // clipboard.
                Assert.EndsWith( "first", zBoard.Do( () => Clipboard.GetText() ).TrimEnd() );

                zBoard.Menu( "clear" );
                zBoard.WaitFor( () => 0 == zList.Items.Count, "Clear" );

                // nothing to copy: the clipboard keeps what it had
                foreach( string sMenu in new[] { "copySelected", "copyAll" } )
                {
                    // These are called through Do rather than Menu, so both have finished before
                    // the assert reads the clipboard.
                    zBoard.Do( () => Board.Call( zBoard.Form, sMenu + "ToClipboardToolStripMenuItem_Click", null, EventArgs.Empty ) );
                }
                Assert.EndsWith( "first", zBoard.Do( () => Clipboard.GetText() ).TrimEnd() );
            }
        }

        [Fact]
        public void Tray_IconFollowsServersAndWindowHidesToIt()
        {
            using( Board zBoard = new Board() )
            {
                ResourceManager zResources = new ResourceManager( "StatusBoard.Properties.Resources", typeof( StatusBoardUI ).Assembly );
                // Icon has no value equality, so the two resource icons are told apart by their
                // Size.
                Size zNormal = ( (Icon)zResources.GetObject( "Status_Normal" ) ).Size;
                Size zAbnormal = ( (Icon)zResources.GetObject( "Status_Abnormal" ) ).Size;
                NotifyIcon zTray = (NotifyIcon)Board.Get( zBoard.Form, "notifyIcon" );
                int nPort = Board.FreePort();
                StatusServerControl zServer = zBoard.NewServer( "Tray", nPort, false, true, true );
                zBoard.WaitConnected( zBoard.Pages<StatusClientControl>().Single() );
                // A running server with a connected client shows the normal icon.
                zBoard.WaitFor( () => zNormal == zTray.Icon.Size, "the normal icon" );

                zBoard.Press( zServer, "Stop" );
                zBoard.WaitFor( () => zAbnormal == zTray.Icon.Size, "the abnormal icon" );

                // Closing the window only hides it: the next two asserts expect it invisible while
                // the UI thread keeps running.
                zBoard.Do( () => zBoard.Form.Close() );
                Assert.False( zBoard.Do( () => zBoard.Form.Visible ) );
                Assert.True( zBoard.Running );
                // The tray menu's restore item brings the window back.
                zBoard.Do( () => Board.Call( zBoard.Form, "restoreEditorContextMenuItem_Click", null, EventArgs.Empty ) );
                Assert.True( zBoard.Do( () => zBoard.Form.Visible ) );
            }
        }

        [Fact]
        public void Help_AboutShowsVersionAndMissingManualWarns()
        {
            Assert.True( File.Exists( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "StatusBoard.pdf" ) ), "the manual ships beside the program" );
            using( Board zBoard = new Board() )
            {
                zBoard.Menu( "about" );
                Form zAbout = zBoard.Dialog( "About" );
                // The About text must include the assembly's informational version.
                string sVersion = ( (AssemblyInformationalVersionAttribute)typeof( StatusBoardUI ).Assembly.GetCustomAttributes( typeof( AssemblyInformationalVersionAttribute ), false )[ 0 ] ).InformationalVersion;
                Assert.Contains( sVersion, (string)Board.Get( zAbout, "msgbox_text" ) );
                zBoard.Answer( zAbout, "OK" );

                // the test host's folder has no manual
                zBoard.Menu( "manual" );
                zBoard.Answer( "Manual Missing", "OK" );
            }
        }

        [Fact]
        public void Exit_ShutsEverythingDownAndSavesTheWindow()
        {
            // There is no using here, because Dispose, which exits through File > Exit, is the
            // step under test.
            Board zBoard = new Board();
            int nPort = Board.FreePort();
            zBoard.NewServer( "Bye", nPort, false, true, true );
            StatusClientControl zClient = zBoard.Pages<StatusClientControl>().Single();
            zBoard.WaitConnected( zClient );
            zBoard.AddItem( zClient, "Kept", FieldType.TextBox, "", "yes" );
            zBoard.WaitFor( () => 1 == zBoard.Fields( zClient ).Count, "the field" );
            zBoard.Do( () => zBoard.Form.Bounds = new Rectangle( 30, 40, 700, 500 ) );

            zBoard.Dispose();

            Assert.False( zBoard.Running );
            // The window bounds set above must be written back in the same x;y;width;height;state
            // form that the restore test reads.
            Assert.Contains( "StatusBoardUI=30;40;700;500;Normal", File.ReadAllText( Path.Combine( Board.Dir, "StatusBoard.ini" ) ) );
            // The field added while running must survive in the server's file.
            Assert.Equal( "yes", ServerStatusFieldSet.Deserialize( Directory.GetFiles( Board.Dir, "*.server.xml" ).Single() ).Fields.Single().Value );
            TcpListener zListener = new TcpListener( IPAddress.Any, nPort );
            // Start throws if the port is still bound, so getting through this line proves the
            // server released its port.
            zListener.Start();
            zListener.Stop();
        }

        [Fact]
        public void ListViewAssist_MovesAddsAndResizesColumns()
        {
            ListView zList = new ListView { View = View.Details, Width = 300 };
            // The handle is created so the list's client size and column widths are real.
            zList.CreateControl();
            foreach( string sItem in new[] { "a", "b", "c", "d" } )
            {
                zList.Items.Add( sItem );
            }
            ListViewAssist.AddColumn( "One", 50, zList );
            ListViewAssist.AddColumn( "Two", 150, zList );
            Func<string> Order = () => string.Concat( zList.Items.Cast<ListViewItem>().Select( zItem => zItem.Text ) );

            zList.Items[ 1 ].Selected = true;
            zList.Items[ 2 ].Selected = true;
            // With b and c selected, moving up one place gives "bcad", and moving down one place
            // undoes it.
            ListViewAssist.MoveListViewItems( zList, -1 );
            Assert.Equal( "bcad", Order() );
            ListViewAssist.MoveListViewItems( zList, 1 );
            Assert.Equal( "abcd", Order() );

            ListViewAssist.ResizeColumnHeaders( zList );
            // The 50:150 width ratio survives the resize, within 3 px of rounding.
            Assert.InRange( zList.Columns[ 1 ].Width - ( 3 * zList.Columns[ 0 ].Width ), -3, 3 );
            // Together, the columns fill the client width to within 2 px.
            Assert.InRange( zList.ClientSize.Width - zList.Columns[ 0 ].Width - zList.Columns[ 1 ].Width, 0, 2 );
        }
    }
}
