using System;
using System.IO;
using System.Xml.Serialization;

using Support.IO;

namespace StatusBoard
{
	/// <summary>
	/// A server's fields with its settings, kept in a .server.xml file.
	/// </summary>
	public class ServerStatusFieldSet : StatusFieldSet
	{
		public int Port { get; set; }
		public string Name { get; set; }
		public string ConnectPassword { get; set; }
		public string EditPassword { get; set; }
		public bool ChatEnabled { get; set; }
		public bool AutoStart { get; set; }

		public ServerStatusFieldSet() {}

		public ServerStatusFieldSet(int nPort, string sName, string sConnectPassword, string sEditPassword, bool bChatEnabled, bool bAutoStart)
		{
			Port = nPort;
			Name = sName;
			ConnectPassword = sConnectPassword;
			EditPassword = sEditPassword;
			ChatEnabled = bChatEnabled;
			AutoStart = bAutoStart;
		}

		public static ServerStatusFieldSet Deserialize(string sFile)
		{
			using(FileStream zStream = File.OpenRead(sFile))
			{
				return (ServerStatusFieldSet)new XmlSerializer(typeof(ServerStatusFieldSet)).Deserialize(zStream);
			}
		}

		public void Serialize(string sFile)
		{
			lock(m_zLock)
			{
				using(FileStream zStream = File.Create(sFile))
				{
					new XmlSerializer(typeof(ServerStatusFieldSet)).Serialize(zStream, this);
				}
			}
		}

		/// <summary>
		/// Gives the field a new Id (the client sends -1) and adds it at the end.
		/// </summary>
		public void AddNewStatusItem(StatusField zField)
		{
			lock(m_zLock)
			{
				int nId = 0;
				foreach(StatusField zExisting in Fields)
				{
					nId = Math.Max(nId, zExisting.Id + 1);
				}
				zField.Id = nId;
				zField.LastUpdated = DateTime.UtcNow;
				Fields.Add(zField);
			}
		}

		public void ResetItems()
		{
			lock(m_zLock)
			{
				foreach(StatusField zField in Fields)
				{
					zField.ResetValue();
				}
			}
		}

		/// <summary>
		/// The fields alone as a plain StatusFieldSet, so no password goes to a client.
		/// </summary>
		public byte[] GetSerializedFieldsOnly()
		{
			lock(m_zLock)
			{
				StatusFieldSet zSet = new StatusFieldSet();
				zSet.Fields.AddRange(Fields);
				return SerializationUtils.GenericSerialize(zSet);
			}
		}
	}
}
