/*
 * Runs a TCP server for one board. A background thread accepts connections and hands each socket
 * to its own StatusServerResponse, which is kept in a dictionary shared with the UI and the other
 * responses. Every access to that dictionary and to the bounded chat history goes through one
 * lock. Responses call UpdateClients to send data to their peers, and Shutdown stops accepting
 * before it shuts down every tracked response.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Support.IO;

namespace StatusBoard
{
	///////////////////////////////
	////	STATUS SERVER
	///////////////////////////////
	/// <summary>
	/// Listens on the set's port; every accepted socket gets a StatusServerResponse thread.
	/// </summary>
	public class StatusServer
	{
		private const int CHAT_LOG_MAX = 128; //as many as a client keeps

		private ServerStatusFieldSet m_zServerSet;
		private TcpListener m_zListener;
		private Thread m_zListenThread;
		private bool m_bRun;
		private Dictionary<StatusServerResponse, Socket> m_dictionaryResponses = new Dictionary<StatusServerResponse, Socket>();
		private List<byte[]> m_listChatMessages = new List<byte[]>();
		private object m_zLockObject = new object();

		public StatusServer(ServerStatusFieldSet zServerSet)
		{
			m_zServerSet = zServerSet;
		}

		public ServerStatusFieldSet ServerSet { get { return(m_zServerSet); } }
		public string Name { get { return(m_zServerSet.Name); } }
		public string ConnectPassword { get { return(m_zServerSet.ConnectPassword); } }
		public string EditPassword { get { return(m_zServerSet.EditPassword); } }
		public bool Listening { get { return(m_bRun); } }

		public bool HasConnectPassword()
		{
			return(!string.IsNullOrEmpty(ConnectPassword));
		}

		public bool HasEditPassword()
		{
			return(!string.IsNullOrEmpty(EditPassword));
		}

		/// <returns>true if the server listens</returns>
		public bool Start()
		{
			try
			{
				// Listens on every local interface. If the port is busy or invalid, the
				// constructor or Start throws; the error is logged and false is returned without
				// starting the thread.
				m_zListener = new TcpListener(IPAddress.Any, m_zServerSet.Port);
				m_zListener.Start();
			}
			catch(Exception e)
			{
				Logger.AddLogLine("Server [" + Name + "] could not listen on port " + m_zServerSet.Port + ": " + e.Message);
				return(false);
			}

			m_bRun = true;
			m_zListenThread = new Thread(new ThreadStart(ListenThread));
			m_zListenThread.Name = "Server:" + m_zServerSet.Port;
			// A background thread does not keep the process alive after the main window closes.
			m_zListenThread.IsBackground = true;
			m_zListenThread.Start();
			return(true);
		}

		private void ListenThread()
		{
			while(m_bRun)
			{
				try
				{
					// Blocks until a client connects. Once Shutdown stops the listener this call
					// throws, and because m_bRun is then false the error is not logged and the
					// loop ends.
					Socket zSocket = m_zListener.AcceptSocket();
					StatusServerResponse zResponse = new StatusServerResponse(zSocket, this);
					lock(m_zLockObject)
					{
						m_dictionaryResponses.Add(zResponse, zSocket);
					}
					Logger.AddLogLine("Server [" + Name + "] client connected: " + zResponse);
					zResponse.StartThread();
				}
				catch(Exception e)
				{
					if(m_bRun)
					{
						Logger.AddLogLine("Server [" + Name + "] accept failed: " + e.Message);
					}
				}
			}
		}

		public void Shutdown()
		{
			m_bRun = false;
			m_zListener.Stop();

			List<StatusServerResponse> listResponses;
			lock(m_zLockObject)
			{
				// The responses are copied and the dictionary cleared under the lock, then each
				// response is shut down outside it, so the lock is not held while they close.
				listResponses = new List<StatusServerResponse>(m_dictionaryResponses.Keys);
				m_dictionaryResponses.Clear();
			}

			foreach(StatusServerResponse zResponse in listResponses)
			{
				zResponse.Shutdown();
			}
		}

		/// <summary>
		/// Sends to every live response but zExcept (null for all); one that fails is dropped.
		/// </summary>
		public void UpdateClients(StatusServerResponse zExcept, byte byCmd, byte[] arrayData)
		{
			lock(m_zLockObject)
			{
				// Loops over a copy because responses that fail are removed from the dictionary
				// inside the loop.
				foreach(StatusServerResponse zResponse in new List<StatusServerResponse>(m_dictionaryResponses.Keys))
				{
					if(zResponse != zExcept && !zResponse.UpdateClient(byCmd, arrayData))
					{
						m_dictionaryResponses.Remove(zResponse);
					}
				}
			}
		}

		public void AddChatMessage(byte[] arrayMessage)
		{
			lock(m_zLockObject)
			{
				m_listChatMessages.Add(arrayMessage);
				// Keeps at most CHAT_LOG_MAX messages by dropping the oldest, so the 129th message
				// removes the first.
				if(CHAT_LOG_MAX < m_listChatMessages.Count)
				{
					m_listChatMessages.RemoveAt(0);
				}
			}
		}

		public byte[][] GetChatMessages()
		{
			lock(m_zLockObject)
			{
				return(m_listChatMessages.ToArray());
			}
		}

		/// <summary>
		/// The connected clients; those whose socket has closed are dropped first.
		/// </summary>
		public string[] GetCurrentResponses()
		{
			List<string> listPeers = new List<string>();
			lock(m_zLockObject)
			{
				foreach(KeyValuePair<StatusServerResponse, Socket> zPair in new List<KeyValuePair<StatusServerResponse, Socket>>(m_dictionaryResponses))
				{
					if(zPair.Value.Connected)
					{
						listPeers.Add(zPair.Key.ToString());
					}
					else
					{
						m_dictionaryResponses.Remove(zPair.Key);
					}
				}
			}
			return(listPeers.ToArray());
		}
	}
}
