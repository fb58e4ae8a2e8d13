namespace StatusBoard
{
	using System;

	/// <summary>
	/// One saved connection and its client tab's options.
	/// </summary>
	[Serializable]
	public class ClientInfo
	{
		public string IPAddress { get; set; }
		public int Port { get; set; }
		public bool AutoConnect { get; set; }
		public bool ShowPopup { get; set; }
		public bool AutoHidePopup { get; set; }
		public bool ShowChatInPopup { get; set; }

		/// <summary>
		/// For the file.
		/// </summary>
		public ClientInfo()
		{
		}

		/// <summary>
		/// A new connection connects at once and pops up on changes, hiding again after the
		/// timeout.
		/// </summary>
		public ClientInfo(string sAddress, int nPort)
		{
			IPAddress = sAddress;
			Port = nPort;
			AutoConnect = true;
			ShowPopup = true;
			AutoHidePopup = true;
		}
	}
}
