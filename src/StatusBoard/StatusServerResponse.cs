/*
 * Serves one accepted client connection on its own thread. The constructor wraps the socket and
 * builds the "host [ip]" label returned by ToString. StartThread then runs ResponseThread, which
 * does the server half of the key exchange and password check in VerifyPassword. After that it
 * reads headers in a loop and passes each one to ParseHeader. ProcessHeader applies the request to
 * the StatusServer's shared field set and picks who gets the result: the sender only, every
 * client, or every client but the sender. Sends from UpdateClient and Shutdown are serialised
 * through m_zLockTransmitObject.
 */
using System;

namespace StatusBoard
{
	///////////////////////////////
	////	STATUS SERVER RESPONSE
	///////////////////////////////
	public class StatusServerResponse : StatusSocket
	{
		/// <summary>
		/// How long VerifyPassword waits for the client's password reply, in milliseconds (60
		/// seconds). The stream's previous timeout is restored afterwards.
		/// </summary>
		private const int PASSWORD_TIMEOUT = 60000;

		//Types
		/////////////
		private enum UpdateClientsEnum
		{
			All,
			Source,
			AllExceptSource,
			None
		}

		/// <summary>
		/// Result of testing one attempt against one server password. NoneSpecified means the
		/// server has no password of that kind set.
		/// </summary>
		private enum PasswordStatus
		{
			NoneSpecified,
			Match,
			Fail
		}

		//Local vars
		///////////////
		private System.Threading.Thread m_zThread;
		private StatusServer m_zStatusServer;
		private string m_sClientIdString = string.Empty;
		/// <summary>
		/// Cleared by a client CMD_SHUTDOWN, a null header read, a failed UpdateClient send or
		/// Shutdown. Clearing it ends the read loop and stops further UpdateClient sends.
		/// </summary>
		private bool m_bRun = true;
		/// <summary>
		/// Decided during VerifyPassword. ProcessHeader checks it before every add, edit, move,
		/// remove or reset request.
		/// </summary>
		private bool m_bAllowEdit;
        /// <summary>
        /// Guards the transmit path so a broadcast update and a shutdown header are not written at
        /// the same time.
        /// </summary>
        private object m_zLockTransmitObject = new object();


		//Constructors
		//////////////
		private StatusServerResponse() {}
		public StatusServerResponse(System.Net.Sockets.Socket zSocket, StatusServer zServer)
		{
			SocketName = "ServerResponse";
		
			m_zSocket = zSocket;
			m_zNetworkStream = new System.Net.Sockets.NetworkStream(m_zSocket);
			m_zStatusServer = zServer;

			string sIp = m_zSocket.RemoteEndPoint.ToString();
			int nEnd = sIp.IndexOf(":");
			if(-1 != nEnd)
			{
				sIp = sIp.Substring(0, nEnd);
			}

			string sHostName = sIp;
			try
			{
				sHostName = System.Net.Dns.GetHostEntry(sIp).HostName;
			}
			catch (Exception)
			{
				//no reverse entry, the address names the client
			}
			m_sClientIdString = sHostName + " [" + sIp + "]";
		}//end StatusServerResponse

		public override string ToString()
		{
			return(m_sClientIdString);
		}
		
		public void StartThread()
		{
			m_zThread = new System.Threading.Thread(new System.Threading.ThreadStart(ResponseThread));
			m_zThread.Name = "Response:[" + m_zSocket.RemoteEndPoint.ToString() + "]";
			m_zThread.Start();
		}

		private void ResponseThread()
		{
			byte[] arrayHeader = null;

			try
			{
				// Until the password is accepted, only handshake packets are read. A rejected
				// client goes straight to the socket close below.
				if(VerifyPassword())
				{
					while(m_bRun && m_bClosedSocket)
					{
						arrayHeader = ReadHeader();
						if(null != arrayHeader)
						{
							// ParseHeader may itself clear m_bRun, for example on CMD_SHUTDOWN,
							// which ends the loop after the current packet.
							ParseHeader(arrayHeader);
						}
						else
						{
							m_bRun = false;
						}
						
					}
				}
			}
			catch (Exception e)
			{
				Support.IO.Logger.AddLogLine("ResponseThread Exception: " + e.ToString());
			}
			
			// This runs however the loop ended, including after an exception, so the socket is
			// always shut down and closed when the thread finishes. Errors from a socket that is
			// already closed are ignored.
			try
			{
				m_zSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
				m_zSocket.Close();
			}
			catch (Exception)
			{
				//don't worry about bailing if the socket is already closed
			}
		}

		private PasswordStatus CheckConnectPassword(string sPass)
		{
			if(!m_zStatusServer.HasConnectPassword())
			{ //server doesnt require a password to connect but lets see if the user knew what to say
				return(PasswordStatus.NoneSpecified);
			}
			else if(sPass.Equals(m_zStatusServer.ConnectPassword))
			{
				return(PasswordStatus.Match); //remote user knew required password
			}

			return(PasswordStatus.Fail);
		}

		/// <summary>
		/// Side effect: sets m_bAllowEdit to true when no edit password is set or the attempt
		/// matches it. VerifyPassword can still set it back to false afterwards.
		/// </summary>
		private PasswordStatus CheckEditPassword(string sPass)
		{
			if(!m_zStatusServer.HasEditPassword())
			{     //no edit pass required, should they be allowed to enter one
					//give them a shot
				m_bAllowEdit = true;
				return(PasswordStatus.NoneSpecified);
			}
			else if(sPass.Equals(m_zStatusServer.EditPassword))
			{
				m_bAllowEdit = true;
				return(PasswordStatus.Match);
			}
		
			return(PasswordStatus.Fail);
		}

		/// <summary>
		/// Server half of the handshake. Read the client's RSA public key, then send a fresh
		/// Rijndael IV and key encrypted with it. Next send CMD_PASSWD carrying three flag bytes
		/// plus the UTF-16 server name. Finally wait for the client's CMD_PASSWD reply. That reply
		/// holds a single password string, which is tested against both the connect and the edit
		/// password.
		/// </summary>
		private bool VerifyPassword()
		{
			byte[] arrayHeader = null;
			byte[] arrayBuffer = null;
			
			if(ReadAndStoreRSA_Public_WriteKey())
			{
				GenerateAndSendRijndaelKeyIV();	

				System.IO.MemoryStream memBuffer = new System.IO.MemoryStream();
				memBuffer.WriteByte(m_zStatusServer.HasConnectPassword() ? (byte)0x1 : (byte)0x0);
				memBuffer.WriteByte(m_zStatusServer.HasEditPassword() ? (byte)0x1 : (byte)0x0);
				memBuffer.WriteByte(m_zStatusServer.ServerSet.ChatEnabled ? (byte)0x1 : (byte)0x0);
				byte[] arrayName = s_zEncoder.GetBytes(m_zStatusServer.Name);
				memBuffer.Write(arrayName, 0, arrayName.Length);
				arrayBuffer = memBuffer.ToArray();
				memBuffer.Close();
				TransmitHeaderDataEncrypted(StatusSocket.CMD_PASSWD, arrayBuffer, 0, arrayBuffer.Length);

				// The longer timeout applies only to this one header read. Read catches its own
				// exceptions, so the restore below always runs.
				int nTmpTimeout = m_zNetworkStream.ReadTimeout;
				m_zNetworkStream.ReadTimeout = PASSWORD_TIMEOUT;
				arrayHeader = ReadHeader();
				
				m_zNetworkStream.ReadTimeout = nTmpTimeout;

				if(null == arrayHeader)
					return(false);

				if(StatusSocket.CMD_PASSWD == arrayHeader[HEADER_INDEX_CMD])
				{
					string sPasswordAttempt = string.Empty;

					// A reply with zero data length leaves the attempt as the empty string.
					if(IsDataPending(arrayHeader))
					{
						arrayBuffer = ReadDataEncrypted(arrayHeader);
						sPasswordAttempt = s_zEncoder.GetString(arrayBuffer);
					}

					bool bAccept = false;
					PasswordStatus tConnectStatus = CheckConnectPassword(sPasswordAttempt);
					PasswordStatus tEditStatus = CheckEditPassword(sPasswordAttempt);
					// Since && binds tighter than ||, this reads as: edit match, or connect match
					// with no failed edit check, or no passwords at all. With connect "a" and edit
					// "b": attempt "b" is accepted with editing, "a" takes the else-if branch as
					// read-only, and "x" fails both branches and is rejected.
					if(
						((PasswordStatus.Match == tEditStatus)) 
					   || ((PasswordStatus.Match == tConnectStatus) && (PasswordStatus.Fail != tEditStatus) || (PasswordStatus.NoneSpecified == tConnectStatus)         && (PasswordStatus.NoneSpecified == tEditStatus))
					  )
					{ //Edit password was right
						//or - Connect was right no edit required
					    //or - connect and edit was not even required
						bAccept = true;
						m_bAllowEdit = true;
					}
					else if(((PasswordStatus.Match == tConnectStatus) && (PasswordStatus.Fail == tEditStatus)) 
						|| ((PasswordStatus.NoneSpecified == tConnectStatus) && (PasswordStatus.Fail == tEditStatus))
						)
					{
						//only gave right connect password, so let connect in
						bAccept = true;
						m_bAllowEdit = false;
					}

					//send back login result
					arrayBuffer = new byte[2];
					// The reply is two bytes: byte 0 says whether the client was accepted and byte
					// 1 says whether it may edit. The return value repeats byte 0.
					arrayBuffer[0] = (bAccept == true) ? (byte)0x1 : (byte)0x0;
					arrayBuffer[1] = (m_bAllowEdit == true) ? (byte)0x1 : (byte)0x0;

					TransmitHeaderDataEncrypted(StatusSocket.CMD_PASSWD, arrayBuffer, 0, arrayBuffer.Length);

					return(arrayBuffer[0] == 1);
				}
			} //end if exchange keys

			return(false);
		}//end VerifyPassword
		
		///////////////////
		//Client Send
		/////////////////
		/// <summary>
		/// Tell the client about an update
		/// </summary>
		/// <param name="byCmd">Cmd for Update</param>
		/// <param name="arrayData">Data correlated with update</param>
		/// <returns>False - if failed to send, may indicate closed socket</returns>
		public bool UpdateClient(byte byCmd, byte[] arrayData)
		{
            lock(m_zLockTransmitObject)
            {
                // Updates from other responses bypass the read loop, so the loop's run conditions
                // are checked here as well. An exception while sending stops this response.
                if(m_bRun && m_bClosedSocket) //wont get parsed by request parse so must make sure we are ok here
                {
                    try
                    {
                        return(TransmitHeaderDataEncrypted(byCmd, arrayData, 0, arrayData.Length));
                    }
                    catch(Exception)
                    {
                        m_bRun = false;
                        return(false);
                    }
                }
                else
                {
                    return(false);
                }
            }
		}

		//Client Request
		//////////////////
		/// <summary>
		/// Requests from client
		/// </summary>
		private void ParseHeader(byte[] arrayHeader)
		{
			byte[] arrayPostHeader = null;

			if(IsDataPending(arrayHeader))
			{
				// Reading the payload first matters: ReadDataEncrypted decompresses it and clears
				// the compression bit in arrayHeader. As a result, byCmdBuf below holds the plain
				// command.
				arrayPostHeader = ReadDataEncrypted(arrayHeader);
			}

			byte[] arrayClientUpdateData = null;
			byte byCmdBuf = arrayHeader[HEADER_INDEX_CMD];
			// ProcessHeader may rewrite byCmdBuf. A reset is answered as CMD_REFRESH_ITEMS, and
			// broadcast compression ORs in the flag bit.
			switch(ProcessHeader(arrayHeader, arrayPostHeader, ref byCmdBuf, ref arrayClientUpdateData))
			{
				case UpdateClientsEnum.All:
				{
					// Passes null as the source where AllExceptSource passes this response.
					m_zStatusServer.UpdateClients(null, byCmdBuf, arrayClientUpdateData);
					break;
				}

				case UpdateClientsEnum.AllExceptSource:
				{
					m_zStatusServer.UpdateClients(this, byCmdBuf, arrayClientUpdateData);
					break;
				}

				case UpdateClientsEnum.Source:
				{
					// Replies to the sender alone go out uncompressed from ProcessHeader.
					// TransmitHeaderDataEncrypted then compresses them itself when that helps.
					UpdateClient(byCmdBuf, arrayClientUpdateData);
					break;
				}
			}
		}

		private UpdateClientsEnum ProcessHeader(byte[] arrayHeader, byte[] arrayPostHeader, ref byte byCmdToSend, ref byte[] arrayClientUpdateData)
		{
			UpdateClientsEnum eReturn = UpdateClientsEnum.None;	

			switch(arrayHeader[HEADER_INDEX_CMD])
			{
				//Requests
				/////////////
				case StatusSocket.CMD_REFRESH_ITEMS:
				{
					arrayClientUpdateData =  m_zStatusServer.ServerSet.GetSerializedFieldsOnly();
					eReturn = UpdateClientsEnum.Source;
					break;
				}

				case StatusSocket.CMD_ADD_ITEM:
				{
					// Without edit rights, eReturn stays None and the request is dropped without
					// any reply.
					if(m_bAllowEdit)
					{	//handle add, get back tag with id in it
						arrayClientUpdateData = ReceiveAddItem(arrayPostHeader, m_zStatusServer.ServerSet);
						eReturn = UpdateClientsEnum.All;
					}
					break;
				}
				
				case StatusSocket.CMD_EDIT_ITEM:
				{
					if(m_bAllowEdit)
					{	//handles edits
						arrayClientUpdateData = ReceiveEditItem(arrayPostHeader, m_zStatusServer.ServerSet);
						if(null != arrayClientUpdateData)
						{
							eReturn = UpdateClientsEnum.All;
						}
					}
					break;
				}
				
				case StatusSocket.CMD_MOVE_ITEM_DOWN:
				{
					if(m_bAllowEdit)
					{
						ReceiveMoveItemDown(arrayPostHeader, m_zStatusServer.ServerSet);
						// The request's own payload is forwarded unchanged to the other clients.
						arrayClientUpdateData = arrayPostHeader;
						eReturn = UpdateClientsEnum.AllExceptSource;
					}
					break;
				}

				case StatusSocket.CMD_REMOVE_ITEMS:
				{
					if(m_bAllowEdit)
					{
						RecieveRemoveItems(arrayPostHeader, m_zStatusServer.ServerSet);
						arrayClientUpdateData = arrayPostHeader;
						eReturn = UpdateClientsEnum.AllExceptSource;
					}
					break;
				}
				
				case StatusSocket.CMD_CHAT_MSG:
				{
					if(m_zStatusServer.ServerSet.ChatEnabled)
					{
						arrayClientUpdateData = arrayPostHeader;
						// The message is stored for later CMD_CHAT_LOG requests, and the raw
						// payload is relayed to the other clients.
						m_zStatusServer.AddChatMessage(arrayPostHeader);
						eReturn = UpdateClientsEnum.AllExceptSource;
					}
					break;
				}
				
				case StatusSocket.CMD_CHAT_LOG:
				{
					if(m_zStatusServer.ServerSet.ChatEnabled)
					{
						// An empty log makes GetChatLog return null, so no reply is sent.
						arrayClientUpdateData = GetChatLog(m_zStatusServer.GetChatMessages());
						if(null != arrayClientUpdateData)
						{
							eReturn = UpdateClientsEnum.Source;
						}
					}
					break;
				}
				
				case StatusSocket.CMD_RESET_ALL:
				{
					if(m_bAllowEdit)
					{
						m_zStatusServer.ServerSet.ResetItems();
						arrayClientUpdateData = m_zStatusServer.ServerSet.GetSerializedFieldsOnly();
						// The reset set is broadcast under the refresh command, so clients treat
						// it like a full reload.
						byCmdToSend = StatusSocket.CMD_REFRESH_ITEMS;
						eReturn = UpdateClientsEnum.All;
					}
					break;
				}
				
				case StatusSocket.CMD_LIST_PEERS:
				{
					arrayClientUpdateData = Support.IO.SerializationUtils.GenericSerialize(m_zStatusServer.GetCurrentResponses());
					eReturn = UpdateClientsEnum.Source;
					break;
				}
				
				case StatusSocket.CMD_SHUTDOWN:
				{
					m_bRun = false;
					break;
				}
				// An unknown command has no handler, so whatever is buffered on the socket is
				// discarded.
				default:
				{
					//cant do the header we just did
					this.FlushInputStream();
					break;
				}	
			}

			// Broadcast data is compressed once here, not once per recipient. The flag bit this
			// sets in byCmdToSend makes TransmitHeaderDataEncrypted skip compressing again. A null
			// result from Compress (too small, or no gain) leaves the data as it was.
			switch(eReturn)
			{
				case UpdateClientsEnum.All:
				case UpdateClientsEnum.AllExceptSource:
				{
					byte[] arrayComRet = Compress(arrayClientUpdateData, 0, arrayClientUpdateData.Length, ref byCmdToSend);
					if(null != arrayComRet)
					{
						arrayClientUpdateData = arrayComRet;
					}

					break;
				}
			}

			return(eReturn);
		} //end ProcessHeader

		//Client Receive
		public byte[] ReceiveAddItem(byte[] arrayPostHeader, ServerStatusFieldSet zSetToAlter)
		{
			StatusField zField = StatusField.Deserialize(arrayPostHeader);
			zSetToAlter.AddNewStatusItem(zField);
			// The field is serialized after AddNewStatusItem, so the broadcast carries the field
			// as the set stored it.
			return(zField.GetSerializedArray());
		}

		public byte[] ReceiveEditItem(byte[] arrayPostHeader, StatusFieldSet zSetToAlter)
		{
			StatusField zField = StatusField.Deserialize(arrayPostHeader);
			if(zSetToAlter.EditStatusItem(zField))
			{
				return(zField.GetSerializedArray());
			}
			
			// Null tells ProcessHeader the edit was refused, so nothing is broadcast.
			return(null);
		}
	
		public void ReceiveMoveItemDown(byte[] arrayPostHeader, StatusFieldSet zSetToAlter)
		{
			int nId = StatusSocket.ReadInt(arrayPostHeader, 0);
			zSetToAlter.MoveStatusItemDown(nId);
		}
		
		public void RecieveRemoveItems(byte[] arrayPostHeader, StatusFieldSet zSetToAlter)
		{
			// The count is the payload length divided by 3. For example, 6 bytes give ids read at
			// offsets 0 and 3.
			int[] arrayIds = new int[arrayPostHeader.Length / StatusSocket.INT_SIZE];
			int nIndex = 0;
			for(int nPos = 0; nPos < arrayPostHeader.Length; nPos += StatusSocket.INT_SIZE)
			{
				arrayIds[nIndex] = StatusSocket.ReadInt(arrayPostHeader, nPos);
				++nIndex;
			}

			zSetToAlter.RemoveStatusItems(arrayIds);
		}

		/// <summary>
		/// Each stored message gets its own CMD_CHAT_MSG header inside one payload. Messages of 10
		/// and 20 bytes yield 4+10+4+20 = 38 bytes.
		/// </summary>
		public byte[] GetChatLog(byte[][] arrayMessages)
		{
			if(0 == arrayMessages.Length)
				return(null);

			System.IO.MemoryStream msBuffer = new System.IO.MemoryStream();
			foreach(byte[] data in arrayMessages)
			{
				byte[] arrayHead = StatusSocket.GetHeader(StatusSocket.CMD_CHAT_MSG, data.Length);
				msBuffer.Write(arrayHead, 0, arrayHead.Length);
				msBuffer.Write(data, 0, data.Length);
			}
			return(msBuffer.ToArray());
		}

		public void Shutdown()
		{
			// Cleared first so UpdateClient refuses new sends. The header is then sent under the
			// lock so it cannot interleave with an update in progress. The one-second sleep gives
			// the header time to go out before the socket is closed.
			m_bRun = false;
			lock(m_zLockTransmitObject)
			{
				TransmitHeader(StatusSocket.CMD_SHUTDOWN);
			}
			System.Threading.Thread.Sleep(1000);
			try
			{
				m_zSocket.Close();
			}
			catch(Exception)
			{
			}
		}
	} //end class StatusServerResponse
} //end namespace
