/*
 * States of a connection, including a disconnect the user asked for.
 */
namespace StatusBoard
{
	public enum ConnectionState
	{
		Disconnected,
		Transitioning,
		Connected,
		DisconnectedByRequest
	}
}
