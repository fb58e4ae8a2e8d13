/*
 * Holds the saved client connections and popup preferences as one process-wide object, stored as
 * XML beside the program. The first read of Instance loads the file, or starts with defaults when
 * there is none. AddClientInfo and RemoveClientInfo change the list and then rewrite the whole
 * file through Persist.
 */
namespace StatusBoard
{
	using System.Collections.Generic;
	using System.IO;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	/// <summary>
	/// The saved connections and the client preferences, kept in ClientInfoSet.xml beside the
	/// program.
	/// </summary>
	public class ClientInfoSet
	{
		private static ClientInfoSet s_zInstance;

		public List<ClientInfo> ClientInfos { get; set; }
		/// <summary>
		/// Seconds, 5 to 60.
		/// </summary>
		public int PopupTimeout { get; set; }
		/// <summary>
		/// 1 to 20.
		/// </summary>
		public int PopupChatMessageLimit { get; set; }
		public bool ShowUpdatedAsTimeSince { get; set; }

		public ClientInfoSet()
		{
			ClientInfos = new List<ClientInfo>();
			// Defaults for a fresh set: a 10-second popup timeout and up to 5 chat messages in the
			// popup.
			PopupTimeout = 10;
			PopupChatMessageLimit = 5;
		}

		private static string FileName
		{
			get { return Path.Combine(Application.StartupPath, "ClientInfoSet.xml"); }
		}

		public static ClientInfoSet Instance
		{
			get
			{
				if (null == s_zInstance)
				{
					if (File.Exists(FileName))
					{
						using (FileStream zStream = File.OpenRead(FileName))
						{
							s_zInstance = (ClientInfoSet)new XmlSerializer(typeof(ClientInfoSet)).Deserialize(zStream);
						}
					}
					else
					{
						s_zInstance = new ClientInfoSet();
					}
				}
				return s_zInstance;
			}
		}

		public void AddClientInfo(ClientInfo zInfo)
		{
			ClientInfos.Add(zInfo);
			Persist();
		}

		public void RemoveClientInfo(ClientInfo zInfo)
		{
			ClientInfos.Remove(zInfo);
			Persist();
		}

		/// <summary>
		/// Writes Instance rather than the object it is called on, so only changes made to Instance
		/// are saved; the file is recreated on each call.
		/// </summary>
		public static void Persist()
		{
			using (FileStream zStream = File.Create(FileName))
			{
				new XmlSerializer(typeof(ClientInfoSet)).Serialize(zStream, Instance);
			}
		}
	}
}
