using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Support.IO
{
	/// <summary>
	/// Turns [Serializable] objects into bytes and back, for sending them over a socket.
	/// </summary>
	public static class SerializationUtils
	{
		public static byte[] GenericSerialize<T>(T zObject)
		{
			using(MemoryStream zStream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(zStream, zObject);
				return zStream.ToArray();
			}
		}

		public static T GenericDeserialize<T>(byte[] arrayData)
		{
			using(MemoryStream zStream = new MemoryStream(arrayData))
			{
				return (T)new BinaryFormatter().Deserialize(zStream);
			}
		}
	}
}
