/*
 * Tests, through xUnit, the rules that the status board's parts follow: the server's password
 * check, failed key handshakes, StatusField value mapping, field-set ids and file round trip,
 * socket compression, rich-text escaping, window settings and list moves. Network tests run real
 * sockets on loopback, and each test that logs first installs a NoLog sink through
 * Logger.InitLogger. PasswordClient and Pipe subclass the protocol classes so the tests can call
 * their protected send and read steps directly. Pipe.Pair runs its key steps in a fixed order
 * before any Send or Receive.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Support.IO;
using Support.UI;
using Xunit;

namespace StatusBoard.Tests
{
    /// <summary>
    /// The rules that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Logger sink that keeps lines in memory so a test can search them; AddLogLines locks the
        /// list because more than one server thread may log at once.
        /// </summary>
        private class NoLog : LoggerI
        {
            public List<string> Lines = new List<string>();
            public void AddLogLines( string[] arrayLines ) { lock( Lines ) { Lines.AddRange( arrayLines ); } }
            public void ClearLog() {}
        }

        /// <summary>
        /// Speaks the protocol as a client does and keeps the server's answer to a password.
        /// </summary>
        private class PasswordClient : StatusClient
        {
            private string m_sPassword;

            /// <summary>
            /// Decrypted reply to CMD_PASSWD; the tests read byte 0 as accepted and byte 1 as may
            /// edit, each set to 1 when true.
            /// </summary>
            public byte[] Answer { get; private set; }

            public PasswordClient( int nPort, string sPassword ) : base( new ClientInfo( "127.0.0.1", nPort ) )
            {
                m_sPassword = sPassword;
            }

            /// <summary>
            /// Runs in place of the normal password step: it sends the stored password, keeps the
            /// reply and closes the socket at once, so the server is done with this client before
            /// the next case connects.
            /// </summary>
            protected override bool HandleInitialConnectPassword( bool bConnectPasswordRequired, bool bEditPasswordRequired, bool bChatEnabled, string sServerName )
            {
                byte[] arrayPassword = s_zEncoder.GetBytes( m_sPassword );
                TransmitHeaderDataEncrypted( CMD_PASSWD, arrayPassword, 0, arrayPassword.Length );
                Answer = ReadDataEncrypted( ReadHeader() );
                m_zSocket.Close();
                return true;
            }
        }

        /// <summary>
        /// One end of an encrypted connection.
        /// </summary>
        private class Pipe : StatusSocket
        {
            /// <summary>
            /// Sets the protected socket and stream fields that the base class sends and reads
            /// through.
            /// </summary>
            public Pipe( Socket zSocket )
            {
                m_zSocket = zSocket;
                m_zNetworkStream = new NetworkStream( zSocket );
                m_bClosedSocket = false;
            }

            /// <summary>
            /// Connect returns before AcceptSocket because the listener queues the connection, so
            /// both ends are made on one thread, and port 0 lets the system pick a free port. The
            /// key steps then run in order: A sends the RSA key that B stores, then B sends the
            /// Rijndael key and IV that A stores. Each read needs its matching send first, since
            /// both ends share this thread.
            /// </summary>
            public static Pipe[] Pair()
            {
                TcpListener zListener = new TcpListener( IPAddress.Loopback, 0 );
                zListener.Start();
                Socket zClient = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
                zClient.Connect( zListener.LocalEndpoint );
                Pipe zA = new Pipe( zClient );
                Pipe zB = new Pipe( zListener.AcceptSocket() );
                zListener.Stop();
                zA.GenerateAndSendRSA_Public_ReadKey();
                Assert.True( zB.ReadAndStoreRSA_Public_WriteKey() );
                zB.GenerateAndSendRijndaelKeyIV();
                Assert.True( zA.ReadAndStoreRijndaelKeyIV() );
                return new[] { zA, zB };
            }

            /// <summary>
            /// Sends an ordinary CMD_ADD_ITEM, which leaves the base class free to compress the
            /// payload.
            /// </summary>
            public void Send( byte[] arrayData )
            {
                TransmitHeaderDataEncrypted( CMD_ADD_ITEM, arrayData, 0, arrayData.Length );
            }

            public byte[] Receive( out bool bCompressed )
            {
                byte[] arrayHeader = ReadHeader();
                // The flag is read before ReadDataEncrypted because the assert below expects the
                // command byte to equal plain CMD_ADD_ITEM afterwards, with the flag gone.
                bCompressed = 0 != ( arrayHeader[ HEADER_INDEX_CMD ] & COMPRESSION_BYTE_FLAG );
                byte[] arrayData = ReadDataEncrypted( arrayHeader );
                Assert.Equal( CMD_ADD_ITEM, arrayHeader[ HEADER_INDEX_CMD ] );
                return arrayData;
            }
        }

        [Fact]
        public void VerifyPassword_AcceptsReadOnlyOrEditOrRefuses()
        {
            Logger.InitLogger( new NoLog(), false );
            // connect password, edit password, answer, accepted, may edit
            var arrayCases = new[]
            {
                new { C = "", E = "", Answer = "", Accept = true, Edit = true },
                new { C = "", E = "", Answer = "any", Accept = true, Edit = true },
                new { C = "c", E = "", Answer = "c", Accept = true, Edit = true },
                new { C = "c", E = "", Answer = "x", Accept = false, Edit = false },
                new { C = "c", E = "", Answer = "", Accept = false, Edit = false },
                new { C = "", E = "e", Answer = "e", Accept = true, Edit = true },
                new { C = "", E = "e", Answer = "x", Accept = true, Edit = false },
                new { C = "", E = "e", Answer = "", Accept = true, Edit = false },
                new { C = "c", E = "e", Answer = "e", Accept = true, Edit = true },
                new { C = "c", E = "e", Answer = "c", Accept = true, Edit = false },
                new { C = "c", E = "e", Answer = "x", Accept = false, Edit = false },
                new { C = "c", E = "e", Answer = "", Accept = false, Edit = false },
            };

            // Cases that share a connect/edit pair share one server; for example, group c/e gets
            // the answers e, c, x and empty. The table's rules are as follows: an empty connect
            // password admits any answer, the edit password also opens the connection, and edit
            // right needs the edit password unless that password is empty.
            foreach( var zGroup in arrayCases.GroupBy( zCase => zCase.C + "/" + zCase.E ) )
            {
                int nPort = Board.FreePort();
                StatusServer zServer = new StatusServer( new ServerStatusFieldSet( nPort, "Rules", zGroup.First().C, zGroup.First().E, false, false ) );
                Assert.True( zServer.Start() );
                try
                {
                    foreach( var zCase in zGroup )
                    {
                        PasswordClient zClient = new PasswordClient( nPort, zCase.Answer );
                        Assert.True( zClient.AttemptConnection() );
                        string sCase = zGroup.Key + " answered '" + zCase.Answer + "'";
                        // Edit right is checked only for accepted answers, since every refused
                        // case in the table has Edit false.
                        Assert.True( zCase.Accept == ( 1 == zClient.Answer[ 0 ] ), sCase );
                        if( zCase.Accept )
                        {
                            Assert.True( zCase.Edit == ( 1 == zClient.Answer[ 1 ] ), sCase );
                        }
                    }
                }
                finally
                {
                    // Shutdown sits in finally so that a failed assert does not leave the server
                    // running while later groups start theirs.
                    zServer.Shutdown();
                }
            }
        }

        [Fact]
        public void Handshake_PeerThatHangsUpIsAFailedConnect()
        {
            Logger.InitLogger( new NoLog(), false );
            // a peer that hangs up at once, and one that takes the key and hangs up partway
            // through the first key block
            foreach( bool bPartial in new[] { false, true } )
            {
                TcpListener zListener = new TcpListener( IPAddress.Loopback, 0 );
                zListener.Start();
                // The peer runs on its own thread because AttemptConnection blocks this one until
                // the peer hangs up.
                Thread zPeer = new Thread( () =>
                {
                    using( Socket zSocket = zListener.AcceptSocket() )
                    {
                        if( bPartial )
                        {
                            BinaryReader zReader = new BinaryReader( new NetworkStream( zSocket ) );
                            // Reads the 4-byte length prefix and then the block it counts, so the
                            // hang-up comes only after the client's key has been taken.
                            zReader.ReadBytes( StatusSocket.ReadInt( zReader.ReadBytes( 4 ), 1 ) );
                            // Sends a short reply; the using block then closes the socket before
                            // the block is complete.
                            zSocket.Send( new byte[] { 4, 0, 1, 0, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7 } );
                        }
                    }
                } );
                zPeer.Start();
                // Both kinds of hang-up must end in AttemptConnection returning false.
                Assert.False( new PasswordClient( ( (IPEndPoint)zListener.LocalEndpoint ).Port, "" ).AttemptConnection() );
                zPeer.Join();
                zListener.Stop();
            }

            // a client that hangs up before its key: the server lets it go without an error
            NoLog zLog = new NoLog();
            // A fresh log, so only lines from the server part are checked.
            Logger.InitLogger( zLog, false );
            int nPort = Board.FreePort();
            StatusServer zServer = new StatusServer( new ServerStatusFieldSet( nPort, "Rules", "", "", false, false ) );
            Assert.True( zServer.Start() );
            // Connects and closes at once, before sending any key.
            new TcpClient( "127.0.0.1", nPort ).Close();
            // Gives the server time to handle the closed connection before Shutdown; without the
            // wait, the log check could pass before the server had handled the connection at all.
            Thread.Sleep( 1000 );
            zServer.Shutdown();
            Assert.DoesNotContain( zLog.Lines.ToArray(), sLine => sLine.Contains( "Exception" ) );
        }

        [Fact]
        public void StatusField_GetValueAndResetValueForEachType()
        {
            // The checkbox maps "True" to the first option and "False" to the second, and
            // ResetValue sets the second option.
            StatusField zCheck = new StatusField( 1, "Lamp", "True", new[] { "On", "Off" }, FieldType.CheckBox );
            Assert.Equal( "On", zCheck.GetValue() );
            zCheck.Value = "False";
            Assert.Equal( "Off", zCheck.GetValue() );
            zCheck.Value = "On";
            Assert.Equal( "On", zCheck.GetValue() );
            zCheck.ResetValue();
            Assert.Equal( "Off", zCheck.Value );

            // With no options, GetValue gives the raw value and ResetValue sets bool.FalseString.
            StatusField zBareCheck = new StatusField( 2, "Bare", "True", new string[ 0 ], FieldType.CheckBox );
            Assert.Equal( "True", zBareCheck.GetValue() );
            zBareCheck.ResetValue();
            Assert.Equal( bool.FalseString, zBareCheck.Value );

            // A pull-down resets to its first option, or to an empty string when it has none.
            StatusField zPullDown = new StatusField( 3, "Stage", "prod", new[] { "dev", "prod" }, FieldType.PullDownList );
            zPullDown.ResetValue();
            Assert.Equal( "dev", zPullDown.Value );
            StatusField zEmptyPullDown = new StatusField( 4, "None", "x", new string[ 0 ], FieldType.PullDownList );
            zEmptyPullDown.ResetValue();
            Assert.Equal( string.Empty, zEmptyPullDown.Value );

            foreach( FieldType eType in new[] { FieldType.ComboBox, FieldType.TextBox } )
            {
                // Combo and text fields ignore their options in both GetValue and ResetValue.
                StatusField zText = new StatusField( 5, "Note", "True", new[] { "a", "b" }, eType );
                Assert.Equal( "True", zText.GetValue() );
                zText.ResetValue();
                Assert.Equal( string.Empty, zText.Value );
            }
        }

        [Fact]
        public void ServerStatusFieldSet_IdsEditsMovesRemovesAndFile()
        {
            // As the file check below shows, the arguments are port, name, connect password, edit
            // password, chat enabled and auto start.
            ServerStatusFieldSet zSet = new ServerStatusFieldSet( 1067, "Set", "secret-c", "secret-e", true, true );
            foreach( string sName in new[] { "a", "b", "c" } )
            {
                // Id -1 makes AddNewStatusItem assign the next id, 0, 1, 2 in order, and stamp
                // LastUpdated.
                zSet.AddNewStatusItem( new StatusField( -1, sName, "", new string[ 0 ], FieldType.TextBox ) );
            }
            Assert.Equal( new[] { 0, 1, 2 }, zSet.Fields.Select( zField => zField.Id ) );
            Assert.True( zSet.Fields.All( zField => zField.LastUpdated > DateTime.UtcNow.AddMinutes( -1 ) ) );

            // Edits match on id: id 9 is absent and returns false, while id 1 replaces b's
            // description and value.
            Assert.False( zSet.EditStatusItem( new StatusField( 9, "ghost", "", new string[ 0 ], FieldType.TextBox ) ) );
            Assert.True( zSet.EditStatusItem( new StatusField( 1, "B", "v", new string[ 0 ], FieldType.TextBox ) ) );
            Assert.Equal( "a,B,c", string.Join( ",", zSet.Fields.Select( zField => zField.Description ) ) );

            // Moving the last item down leaves the order as it is; moving the first item swaps it
            // with the second, so a,B,c becomes B,a,c.
            zSet.MoveStatusItemDown( 2 );
            zSet.MoveStatusItemDown( 0 );
            Assert.Equal( "B,a,c", string.Join( ",", zSet.Fields.Select( zField => zField.Description ) ) );

            // Removal goes by id: ids 0 and 2 are a and c, leaving B with id 1. The next add then
            // gets id 2, not the freed 0.
            zSet.RemoveStatusItems( new[] { 0, 2 } );
            zSet.AddNewStatusItem( new StatusField( -1, "d", "", new string[ 0 ], FieldType.TextBox ) );
            Assert.Equal( new[] { 1, 2 }, zSet.Fields.Select( zField => zField.Id ) );

            string sFile = Path.GetTempFileName();
            zSet.Serialize( sFile );
            ServerStatusFieldSet zLoaded = ServerStatusFieldSet.Deserialize( sFile );
            File.Delete( sFile );
            // The round trip through the file keeps every setting, both passwords included.
            Assert.Equal( "Set|1067|secret-c|secret-e|True|True|B=v,d=", zLoaded.Name + "|" + zLoaded.Port + "|" + zLoaded.ConnectPassword + "|" + zLoaded.EditPassword + "|" + zLoaded.ChatEnabled + "|" + zLoaded.AutoStart + "|" + string.Join( ",", zLoaded.Fields.Select( zField => zField.Description + "=" + zField.Value ) ) );

            // The client copy deserializes as a plain StatusFieldSet holding only the two fields.
            // Reading its bytes as both UTF-8 and UTF-16 checks that neither password's text
            // appears in either encoding.
            byte[] arrayForClients = zSet.GetSerializedFieldsOnly();
            Assert.IsType<StatusFieldSet>( SerializationUtils.GenericDeserialize<object>( arrayForClients ) );
            Assert.Equal( 2, StatusFieldSet.Deserialize( arrayForClients ).Fields.Count );
            string sBytes = System.Text.Encoding.UTF8.GetString( arrayForClients ) + System.Text.Encoding.Unicode.GetString( arrayForClients );
            Assert.DoesNotContain( "secret", sBytes );
        }

        [Fact]
        public void StatusSocket_CompressesLargePayloadsAndCarriesMoreThanOneMtu()
        {
            Logger.InitLogger( new NoLog(), false );
            Pipe[] arrayPipes = Pipe.Pair();
            byte[] arrayRandom = new byte[ 5000 ];
            // The fixed seed gives the same bytes on every run.
            new Random( 7 ).NextBytes( arrayRandom );
            bool bCompressed;

            // 100 zero bytes fall under the size limit. Both 5000-byte arrays exceed one MTU, so
            // they check that Receive gathers a message that arrives in pieces.
            foreach( byte[] arrayData in new[] { new byte[ 100 ], Enumerable.Repeat( (byte)'A', 5000 ).ToArray(), arrayRandom } )
            {
                arrayPipes[ 0 ].Send( arrayData );
                Assert.Equal( arrayData, arrayPipes[ 1 ].Receive( out bCompressed ) );
                // under 150 bytes, or when deflate does not make it smaller, it goes as it is
                Assert.Equal( arrayData.Length >= 150 && arrayData != arrayRandom, bCompressed );
            }
        }

        [Fact]
        public void RichTextWriter_EscapesControlCharactersAndNonAscii()
        {
            RichTextWriter zWriter = new RichTextWriter();
            // Backslash and braces are RTF control characters, and 'é' and the CJK text lie
            // outside ASCII, so each must be escaped for RichTextBox to read it back unchanged.
            zWriter.AddBoldColorText( "a\\b {c}", Color.Red );
            zWriter.AddNewLine( "café 日本" );
            zWriter.AddText( "}{" );

            RichTextBox zBox = new RichTextBox();
            zBox.Rtf = zWriter.GetRichText();
            // The expected text shows that AddNewLine puts its break after its text; TrimEnd drops
            // the line ends that the box adds at the end.
            Assert.Equal( "a\\b {c}café 日本\n}{", zBox.Text.TrimEnd( '\n' ) );
        }

        [Fact]
        public void IniManager_RestoresWindowSettingsAndIgnoresFirstStart()
        {
            // StartPosition Manual makes the form keep the bounds it is given.
            Form zForm = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle( 10, 20, 400, 300 ) };
            string sSettings = IniManager.GetFormSettings( zForm );

            Form zRestored = new Form();
            IniManager.RestoreState( zRestored, sSettings );
            Assert.Equal( new Rectangle( 10, 20, 400, 300 ), zRestored.Bounds );
            Assert.Equal( FormWindowState.Normal, zRestored.WindowState );

            Form zFirst = new Form { Bounds = new Rectangle( 1, 2, 300, 200 ) };
            // An empty settings string, as on a first start, leaves the form's own bounds alone.
            IniManager.RestoreState( zFirst, string.Empty );
            Assert.Equal( new Rectangle( 1, 2, 300, 200 ), zFirst.Bounds );
        }

        [Fact]
        public void ListViewAssist_MovesStopAtTheEnds()
        {
            ListView zList = new ListView();
            // Creates the control's handle before items are added and selected.
            zList.CreateControl();
            foreach( string sItem in new[] { "a", "b", "c", "d" } )
            {
                zList.Items.Add( sItem );
            }
            Func<string> Order = () => string.Concat( zList.Items.Cast<ListViewItem>().Select( zItem => zItem.Text ) );

            zList.Items[ 0 ].Selected = true;
            zList.Items[ 2 ].Selected = true;
            // a is at the top and stays while c moves up past b. On the next call c sits under the
            // selected a, which cannot move, so c stays too.
            ListViewAssist.MoveListViewItems( zList, -1 );
            Assert.Equal( "acbd", Order() );
            ListViewAssist.MoveListViewItems( zList, -1 );
            Assert.Equal( "acbd", Order() );

            foreach( ListViewItem zItem in zList.Items )
            {
                zItem.Selected = "ad".Contains( zItem.Text );
            }
            // d at the bottom stays while a moves down one place per call, from acbd to cabd to
            // cbad. a then sits above the selected d and stops.
            ListViewAssist.MoveListViewItems( zList, 1 );
            Assert.Equal( "cabd", Order() );
            ListViewAssist.MoveListViewItems( zList, 1 );
            Assert.Equal( "cbad", Order() );
            ListViewAssist.MoveListViewItems( zList, 1 );
            Assert.Equal( "cbad", Order() );
        }
    }
}
