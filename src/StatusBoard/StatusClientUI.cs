/*
 * Keeps a status board client in sync with its server and shows server commands on a
 * StatusClientControl. HandleInitialConnectPassword either asks the control for passwords or sends
 * empty credentials at once. TransmitCredentials sends the password encrypted and reads one reply
 * on the calling thread. Only when that reply accepts the login does it start ClientThread. That
 * thread requests the items and the chat log, then reads and dispatches headers through
 * ProcessHeader until Shutdown clears m_bRun or the socket is marked closed. A chat log reply
 * packs several messages, which ParseWrappedMessages splits and feeds back into ProcessHeader.
 */
using System;
using System.Net.Sockets;
using System.Drawing;
using Support.IO;
namespace StatusBoard
{
	public class StatusClientUI : StatusClient
	{
		private System.Threading.Thread m_zClientThread;
		protected StatusClientControl m_zStatusClientControl;
		private bool m_bChatEnabled;
		/// <summary>
		/// Cleared only by Shutdown; together with m_bClosedSocket it ends the read loop in
		/// ClientThread.
		/// </summary>
		private bool m_bRun = true;
		public StatusClientUI(StatusClientControl zControl, ClientInfo zInfo) : base(zInfo)
		{
			this.m_zStatusClientControl = zControl;
		}
		public void StartClientThread()
		{
			this.m_zClientThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.ClientThread));
			this.m_zClientThread.Name = "ClientThread: " + this.m_zClientInfo.IPAddress + ":" + this.m_zClientInfo.Port;
			this.m_zClientThread.Start();
		}
		private void ClientThread()
		{
			byte[] arrayHeader = null;
			try
			{
				// Both requests go out before the loop starts, so the loop below reads and handles
				// their replies.
				this.RequestRefreshItems();
				this.RequestChatLog();
				while (this.m_bRun && !this.m_bClosedSocket)
				{
					arrayHeader = this.ReadHeader();
					if (arrayHeader != null)
					{
						this.ParseHeader(arrayHeader);
					}
				}
			}
			catch (System.Exception ex)
			{
				Logger.AddLogLine("StartClientThread Exception: " + ex.ToString());
			}
			// Cleanup runs whether the loop ended normally or by exception; errors from a socket
			// that is already closed are ignored.
			try
			{
				this.m_zSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
				this.m_zSocket.Close();
			}
			catch (System.Exception)
			{
			}
			this.m_zStatusClientControl.UpdateState(ConnectionState.Disconnected);
		}
		private void ParseHeader(byte[] arrayHeader)
		{
			byte[] arrayPostHeader = null;
			// A payload is read only when the header announces one; otherwise ProcessHeader
			// receives null.
			if (base.IsDataPending(arrayHeader))
			{
				arrayPostHeader = base.ReadDataEncrypted(arrayHeader);
			}
			this.ProcessHeader(arrayHeader, arrayPostHeader);
		}
		private void ParseWrappedMessages(byte[] arrayWrapped)
		{
			byte[] arrayHeader = new byte[HEADER_SIZE];
			byte[] arrayData = null;
			int i = 0;
			// Runs while a whole header still fits; trailing bytes shorter than HEADER_SIZE are
			// ignored.
			while (i <= arrayWrapped.Length - HEADER_SIZE)
			{
				System.Array.Copy(arrayWrapped, i, arrayHeader, 0, HEADER_SIZE);
				if (base.IsDataPending(arrayHeader))
				{
					int nDataLength = StatusSocket.ReadInt(arrayHeader, HEADER_INDEX_DATA_LENGTH);
					i += HEADER_SIZE;
					// Checks that the announced payload fits in the bytes that remain; if it does
					// not, the rest of the buffer is dropped.
					if (i <= arrayWrapped.Length - nDataLength)
					{
						arrayData = new byte[nDataLength];
						System.Array.Copy(arrayWrapped, i, arrayData, 0, nDataLength);
						this.ProcessHeader(arrayHeader, arrayData);
					}
					else
					{
						Logger.AddLogLine("Server transferred a badly formatted wrapped message!");
						return;
					}
					i += nDataLength;
				}
				else
				{
					this.ProcessHeader(arrayHeader, null);
					i += HEADER_SIZE;
				}
			}
		}
		private void ProcessHeader(byte[] arrayHeader, byte[] arrayPostHeader)
		{
			switch (arrayHeader[HEADER_INDEX_CMD])
			{
			case CMD_REFRESH_ITEMS:
				if (arrayPostHeader != null)
				{
					this.m_zStatusClientControl.UpdateStatusFieldPanel(StatusFieldSet.Deserialize(arrayPostHeader));
					return;
				}
				break;
			case CMD_ADD_ITEM:
				if (arrayPostHeader != null)
				{
					this.m_zStatusClientControl.AddStatusFieldControl(StatusField.Deserialize(arrayPostHeader));
					return;
				}
				break;
			case CMD_EDIT_ITEM:
				if (arrayPostHeader != null)
				{
					this.m_zStatusClientControl.EditStatusFieldControl(StatusField.Deserialize(arrayPostHeader));
					return;
				}
				break;
			case CMD_REMOVE_ITEMS:
				if (arrayPostHeader != null)
				{
					int[] arrayIds = new int[arrayPostHeader.Length / INT_SIZE];
					int nIndex = 0;
					// Ids are read in order at offsets 0, INT_SIZE, 2*INT_SIZE and so on.
					for (int i = 0; i < arrayPostHeader.Length; i += INT_SIZE)
					{
						arrayIds[nIndex] = StatusSocket.ReadInt(arrayPostHeader, i);
						nIndex++;
					}
					this.m_zStatusClientControl.RemoveControls(arrayIds);
					return;
				}
				break;
			case CMD_MOVE_ITEM_DOWN:
				if (arrayPostHeader != null)
				{
					this.m_zStatusClientControl.AdjustControlIndex(StatusSocket.ReadInt(arrayPostHeader, 0), false, false);
					return;
				}
				break;
			case CMD_LIST_PEERS:
			{
				Logger.AddLogLine("-- Current Peers --");
				Logger.AddLogLines(SerializationUtils.GenericDeserialize<string[]>(arrayPostHeader));
				return;
			}
			case CMD_SHUTDOWN:
				this.Shutdown();
				return;
			case CMD_PASSWD:
				// The edit reply is a single byte, and a value of 1 enables editing.
				if (arrayPostHeader != null && 1 == arrayPostHeader.Length)
				{
					this.m_zStatusClientControl.EnableEdit(arrayPostHeader[0] == 1);
					return;
				}
				break;
			case CMD_CHAT_MSG:
			{
				// Payload layout: the first three bytes are red, green and blue, and the rest is
				// encoded text.
				System.Drawing.Color zColor = System.Drawing.Color.FromArgb(arrayPostHeader[0], arrayPostHeader[1], arrayPostHeader[2]);
				string sText = StatusSocket.s_zEncoder.GetString(arrayPostHeader, 3, arrayPostHeader.Length - 3);
				// The first 16 characters are passed apart from the remainder, so a 20-character
				// text gives parts of 16 and 4. Text of 16 characters or fewer is not shown.
				if (16 < sText.Length)
				{
					this.m_zStatusClientControl.AddChatText(zColor, sText.Substring(0, 16), sText.Substring(16, sText.Length - 16), false);
					return;
				}
				break;
			}
			case CMD_CHAT_LOG:
				this.ParseWrappedMessages(arrayPostHeader);
				return;
			default:
				// Any unrecognized command makes the client flush its input stream.
				this.FlushInputStream();
				break;
			}
		}
		public void Shutdown()
		{
			// Both flags are set before the shutdown command is sent, so the client thread's loop
			// stops.
			this.m_bClosedSocket = true;
			this.m_bRun = false;
			this.TransmitHeader(CMD_SHUTDOWN);
			try
			{
				this.m_zSocket.Close();
			}
			catch (System.Exception)
			{
			}
		}
		protected override bool HandleInitialConnectPassword(bool bConnectPasswordRequired, bool bEditPasswordRequired, bool bChatEnabled, string sServerName)
		{
			this.StatusBoardName = sServerName;
			this.m_zStatusClientControl.SetTabTitle(sServerName + " [" + this.m_zClientInfo.IPAddress + ":" + this.m_zClientInfo.Port + "]");
			this.m_bChatEnabled = bChatEnabled;
			if (bConnectPasswordRequired || bEditPasswordRequired)
			{
				this.m_zStatusClientControl.SetupQueryPassword(bConnectPasswordRequired, bEditPasswordRequired);
			}
			else
			{
				this.TransmitCredentials(string.Empty);
			}
			// Returns true whichever path was taken.
			return true;
		}
		public void TransmitCredentials(string sPassword)
		{
			byte[] arrayPassword = StatusSocket.s_zEncoder.GetBytes(sPassword);
			this.TransmitHeaderDataEncrypted(CMD_PASSWD, arrayPassword, 0, arrayPassword.Length);
			byte[] arrayHeader = this.ReadHeader();
			byte[] arrayReply = null;
			if (arrayHeader != null)
			{
				arrayReply = this.ReadDataEncrypted(arrayHeader);
				// A successful reply is exactly two bytes: the first byte is 1 when the login is
				// accepted, and the second byte is 1 when editing is granted.
				if (arrayReply != null && 2 == arrayReply.Length && arrayReply[0] == 1)
				{
					this.m_zStatusClientControl.UpdateState(ConnectionState.Connected);
					this.m_zStatusClientControl.EnableChat(this.m_bChatEnabled);
					this.m_zStatusClientControl.EnableEdit(arrayReply[1] == 1);
					// The thread starts only after this synchronous read, so the two reads never
					// compete for the socket.
					this.StartClientThread();
					return;
				}
			}
			// Any other outcome, including a missing header, leaves the control disconnected.
			this.m_zStatusClientControl.UpdateState(ConnectionState.Disconnected);
			this.m_zStatusClientControl.DisplayDisconnectReason("Invalid password specified or server timeout expired!");
		}
	}
}
