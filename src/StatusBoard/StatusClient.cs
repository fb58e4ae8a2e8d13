/*
 * Client end of a status-board connection. AttemptConnection resolves the configured host to an
 * IPv4 address, opens a TCP socket and runs the handshake inherited from StatusSocket. In that
 * handshake, HandleInitialConnect sends an RSA public key, receives the symmetric key and IV, and
 * reads the server's password request. It hands that request's flags and server name to the
 * subclass through HandleInitialConnectPassword. Each Request method builds one payload and sends
 * it under a single command header. They depend on the encryptor set up by the handshake, so they
 * belong after a successful AttemptConnection.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace StatusBoard
{
	///////////////////////////////
	////	STATUS CLIENT
	///////////////////////////////
	public abstract class StatusClient : StatusSocket
	{
		//Local
		//////
		protected ClientInfo m_zClientInfo;
		
		//properties
		public string StatusBoardName { get; set;}
		/// <summary>
		/// Returns the stored object itself. Only the constructor that takes a ClientInfo sets it.
		/// </summary>
		public ClientInfo ClientInformation { get { return(m_zClientInfo); } }

		//constructors
		protected StatusClient() {}
		protected StatusClient(ClientInfo zInfo)
		{
			SocketName      = "ClientSocket";
			
			// AttemptConnection reads the host text and port from this object.
			m_zClientInfo   = zInfo;
		}

		/// <summary>
		/// Try to connect to the SB server and send/req CONNECT/EDIT passwords
		/// </summary>
		/// <returns>True if connection successful and authenticated</returns>
		public bool AttemptConnection()
		{
			// A new socket is created on every attempt, so retrying after a failure does not reuse
			// a closed socket.
			m_zSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			// Linger is on with a zero timeout, so Close drops the connection at once instead of
			// waiting for unsent data to drain.
			LingerOption option = new LingerOption(true, 0);
			m_zSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, option);
			
			//try to connect by name
			IPAddress connectIp = null;
			// A literal address is tried first. Parse throws on a host name, which leaves
			// connectIp null so the DNS lookup below runs.
			try
			{
				connectIp = IPAddress.Parse(m_zClientInfo.IPAddress);
			}
			catch (Exception)
			{
			}

			if(null == connectIp)
			{
				try
				{
					IPAddress[] addys = Dns.GetHostAddresses(m_zClientInfo.IPAddress);
					for(int i = 0; i < addys.Length; ++i)
					{
						
						IPAddress tmpAddy = addys[i];
						if(AddressFamily.InterNetwork == tmpAddy.AddressFamily && !tmpAddy.IsIPv6LinkLocal && !tmpAddy.IsIPv6Multicast && !tmpAddy.IsIPv6SiteLocal)
						{
							connectIp = addys[i];
						}
					}
				}
				catch (Exception)
				{
				}
			}

			// Null here covers an unparsable address, a failed lookup and a lookup that returned
			// no IPv4 address.
			if(null == connectIp)
			{
				Support.IO.Logger.AddLogLine("Invalid IP Adress and/or DNS name specified! [" + m_zClientInfo.IPAddress + "]");
				return(false);
			}
			
			try
			{
				m_zSocket.Connect(new IPEndPoint(connectIp, m_zClientInfo.Port));
				m_zNetworkStream = new NetworkStream(m_zSocket);
				// Clears the base class's closed flag now that a stream exists over the connected
				// socket.
				m_bClosedSocket = false;
			}
			catch (Exception e)
			{
				Support.IO.Logger.AddLogLine("AttemptConnection Exception: " + e.ToString());
				m_zSocket.Close();
				return(false);
			}

			// The key exchange and password step run before the caller sees success. If they fail,
			// the socket is closed and false is returned.
			if(this.HandleInitialConnect())
			{	//good connection
				return(true);
			}
			else
			{
				m_zSocket.Close();
			}
			return(false);

		}//end AttemptConnection

		/// <summary>
		/// The steps mirror the server's VerifyPassword in reverse order: send our RSA public key,
		/// read the IV and key halves the server encrypted with it, then read one CMD_PASSWD
		/// packet. Its payload is a connect-password flag byte, an edit-password flag byte, a chat
		/// flag byte, and then the UTF-16 server name from offset 3.
		/// </summary>
		protected bool HandleInitialConnect()
		{
			GenerateAndSendRSA_Public_ReadKey();
			if(ReadAndStoreRijndaelKeyIV())
			{
				byte[] arrayHeader = null;
				string sName = string.Empty;
				arrayHeader = ReadHeader(); //read password request
				if(null != arrayHeader && StatusSocket.CMD_PASSWD == arrayHeader[HEADER_INDEX_CMD])
				{
					byte[] arrayNameBuffer = ReadDataEncrypted(arrayHeader);
					if(4 < arrayHeader.Length)
					{
						try
						{
							// A null buffer from a failed read, or a payload shorter than 3 bytes,
							// throws here and is reported as a failed connection.
							sName = s_zEncoder.GetString(arrayNameBuffer, 3, arrayNameBuffer.Length - 3);
							return(HandleInitialConnectPassword(arrayNameBuffer[0] == 0x1, arrayNameBuffer[1] == 0x1, arrayNameBuffer[2] == 0x1, sName));
						}
						catch (Exception)
						{
							return(false);
						}
					}
				}
			}
			
			return(false);
		}

		/// <summary>
		/// Write an add for a new status item
		/// </summary>
		/// <param name="zField"></param>
		public void RequestAddItem(StatusField zField)
		{
			// The serialized field goes out as is. TransmitHeaderDataEncrypted may compress it and
			// set the flag bit on the command.
			byte[] arraySerialData = zField.GetSerializedArray();
			TransmitHeaderDataEncrypted(StatusSocket.CMD_ADD_ITEM, arraySerialData, 0, arraySerialData.Length);
		}

		public void RequestEditItem(StatusField zField)
		{
			byte[] arraySerialData = zField.GetSerializedArray();
			TransmitHeaderDataEncrypted(StatusSocket.CMD_EDIT_ITEM, arraySerialData, 0, arraySerialData.Length);
		}

		public void RequestMoveItemDown(int nId)
		{
			// Ids travel as 3-byte values, so only the low 24 bits of nId reach the server.
			byte[] arraySerialData = new byte[INT_SIZE];
			WriteInt(arraySerialData, 0, nId);
			TransmitHeaderDataEncrypted(StatusSocket.CMD_MOVE_ITEM_DOWN, arraySerialData, 0, arraySerialData.Length);
		}

		/// <summary>
		/// ask server to delete item(s)
		/// </summary>
		/// <param name="arrayIds">ids of items to be deleted</param>
		public void RequestRemoveItems(int[] arrayIds)
		{
			//create cat'd it's as bytes
			byte[] arraySerialData = new byte[arrayIds.Length * INT_SIZE];
			// Ids are packed back to back with no count in front. The receiver derives the count
			// from the payload length divided by INT_SIZE. For example, ids {5, 9} become the 6
			// bytes 00 00 05 00 00 09.
			for(int i = 0; i < arrayIds.Length; ++i)
			{
				WriteInt(arraySerialData, (i * INT_SIZE), arrayIds[i]);
			}

			//send header/request
			TransmitHeaderDataEncrypted(StatusSocket.CMD_REMOVE_ITEMS, arraySerialData, 0, arraySerialData.Length);
		}

		public void RequestChatMessage(Color zColor, string sName, string sMessage)
		{
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			// The layout is R, G and B bytes, then the UTF-16 bytes of name and message joined
			// with no separator or length between them.
			ms.WriteByte(zColor.R);
			ms.WriteByte(zColor.G);
			ms.WriteByte(zColor.B);
			byte[] arrayTalk = StatusSocket.s_zEncoder.GetBytes(sName + sMessage);
			ms.Write(arrayTalk, 0, arrayTalk.Length);
			byte[] arrayPacket = ms.ToArray();
			TransmitHeaderDataEncrypted(StatusSocket.CMD_CHAT_MSG, arrayPacket, 0, arrayPacket.Length);
		}

		public void RequestStatusFieldsReset()
		{
			// Header-only requests carry a data length of zero, so the server reads no payload for
			// them.
			TransmitHeader(StatusSocket.CMD_RESET_ALL);
		}

		public void RequestRefreshItems()
		{
			TransmitHeader(StatusSocket.CMD_REFRESH_ITEMS);
		}

		public void RequestChatLog()
		{
			TransmitHeader(StatusSocket.CMD_CHAT_LOG);
		}

		public void RequestPeers()
		{
			TransmitHeader(StatusSocket.CMD_LIST_PEERS);
		}

		protected abstract bool HandleInitialConnectPassword(bool bConnectPasswordRequired, bool bEditPasswordRequired, bool bChatEnabled, string sServerName);
	
	} //end class StatusClient

} //end namespace
