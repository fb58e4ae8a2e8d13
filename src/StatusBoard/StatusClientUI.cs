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
			byte[] array = null;
			try
			{
				this.RequestRefreshItems();
				this.RequestChatLog();
				while (this.m_bRun && !this.m_bClosedSocket)
				{
					array = this.ReadHeader();
					if (array != null)
					{
						this.ParseHeader(array);
					}
				}
			}
			catch (System.Exception ex)
			{
				Logger.AddLogLine("StartClientThread Exception: " + ex.ToString());
			}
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
			if (base.IsDataPending(arrayHeader))
			{
				arrayPostHeader = base.ReadDataEncrypted(arrayHeader);
			}
			this.ProcessHeader(arrayHeader, arrayPostHeader);
		}
		private void ParseWrappedMessages(byte[] arrayWrapped)
		{
			byte[] array = new byte[HEADER_SIZE];
			byte[] array2 = null;
			int i = 0;
			while (i <= arrayWrapped.Length - HEADER_SIZE)
			{
				System.Array.Copy(arrayWrapped, i, array, 0, HEADER_SIZE);
				if (base.IsDataPending(array))
				{
					int num = StatusSocket.ReadInt(array, HEADER_INDEX_DATA_LENGTH);
					i += HEADER_SIZE;
					if (i <= arrayWrapped.Length - num)
					{
						array2 = new byte[num];
						System.Array.Copy(arrayWrapped, i, array2, 0, num);
						this.ProcessHeader(array, array2);
					}
					else
					{
						Logger.AddLogLine("Server transferred a badly formatted wrapped message!");
						return;
					}
					i += num;
				}
				else
				{
					this.ProcessHeader(array, null);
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
					StatusFieldSet statusFieldSet = StatusFieldSet.Deserialize(arrayPostHeader);
					this.m_zStatusClientControl.UpdateStatusFieldPanel(statusFieldSet);
					return;
				}
				break;
			case CMD_ADD_ITEM:
				if (arrayPostHeader != null)
				{
					StatusField field = StatusField.Deserialize(arrayPostHeader);
					this.m_zStatusClientControl.AddStatusFieldControl(field);
					return;
				}
				break;
			case CMD_EDIT_ITEM:
				if (arrayPostHeader != null)
				{
					StatusField field2 = StatusField.Deserialize(arrayPostHeader);
					this.m_zStatusClientControl.EditStatusFieldControl(field2);
					return;
				}
				break;
			case CMD_REMOVE_ITEMS:
				if (arrayPostHeader != null)
				{
					int[] array = new int[arrayPostHeader.Length / INT_SIZE];
					int num = 0;
					for (int i = 0; i < arrayPostHeader.Length; i += INT_SIZE)
					{
						array[num] = StatusSocket.ReadInt(arrayPostHeader, i);
						num++;
					}
					this.m_zStatusClientControl.RemoveControls(array);
					return;
				}
				break;
			case CMD_MOVE_ITEM_DOWN:
				if (arrayPostHeader != null)
				{
					int num2 = StatusSocket.ReadInt(arrayPostHeader, 0);
					this.m_zStatusClientControl.AdjustControlIndex(num2, false, false);
					return;
				}
				break;
			case CMD_LIST_PEERS:
			{
				string[] array2 = SerializationUtils.GenericDeserialize<string[]>(arrayPostHeader);
				Logger.AddLogLine("-- Current Peers --");
				Logger.AddLogLines(array2);
				return;
			}
			case CMD_SHUTDOWN:
				this.Shutdown();
				return;
			case CMD_PASSWD:
				if (arrayPostHeader != null && 1 == arrayPostHeader.Length)
				{
					this.m_zStatusClientControl.EnableEdit(arrayPostHeader[0] == 1);
					return;
				}
				break;
			case CMD_CHAT_MSG:
			{
				byte b = arrayPostHeader[0];
				byte b2 = arrayPostHeader[1];
				byte b3 = arrayPostHeader[2];
				System.Drawing.Color color = System.Drawing.Color.FromArgb((int)b, (int)b2, (int)b3);
				string text = StatusSocket.s_zEncoder.GetString(arrayPostHeader, 3, arrayPostHeader.Length - 3);
				if (16 < text.Length)
				{
					this.m_zStatusClientControl.AddChatText(color, text.Substring(0, 16), text.Substring(16, text.Length - 16), false);
					return;
				}
				break;
			}
			case CMD_CHAT_LOG:
				this.ParseWrappedMessages(arrayPostHeader);
				return;
			default:
				this.FlushInputStream();
				break;
			}
		}
		public void Shutdown()
		{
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
			return true;
		}
		public void TransmitCredentials(string sPassword)
		{
			byte[] bytes = StatusSocket.s_zEncoder.GetBytes(sPassword);
			this.TransmitHeaderDataEncrypted(CMD_PASSWD, bytes, 0, bytes.Length);
			byte[] array = this.ReadHeader();
			byte[] array2 = null;
			if (array != null)
			{
				array2 = this.ReadDataEncrypted(array);
				if (array2 != null && 2 == array2.Length && array2[0] == 1)
				{
					this.m_zStatusClientControl.UpdateState(ConnectionState.Connected);
					this.m_zStatusClientControl.EnableChat(this.m_bChatEnabled);
					this.m_zStatusClientControl.EnableEdit(array2[1] == 1);
					this.StartClientThread();
					return;
				}
			}
			this.m_zStatusClientControl.UpdateState(ConnectionState.Disconnected);
			this.m_zStatusClientControl.DisplayDisconnectReason("Invalid password specified or server timeout expired!");
		}
	}
}
