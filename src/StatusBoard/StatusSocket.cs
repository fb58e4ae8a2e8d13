/*
 * Framing, encryption and compression shared by the client and the server. Each packet is a 4-byte
 * header, a command byte plus a 3-byte big-endian length, followed by the payload. Payloads are
 * written and read in chunks of at most MTUSIZE bytes, and both sides exchange an acknowledgement
 * byte when their running counters equal MAX_DATA_BLOCKS_WRITTEN_WITHOUT_RESPONSE. The numbered
 * steps form the handshake: one side sends an RSA public key, and the other replies with an
 * RSA-encrypted Rijndael IV and two 16-byte key halves. Later payloads go through the resulting
 * encryptor and decryptor, optionally Deflate-compressed with the command's high bit set.
 */
using System;
using System.Net.Sockets;

namespace StatusBoard
{
	///////////////////////////////
	////	STATUS SOCKET
	///////////////////////////////
	public abstract class StatusSocket
	{
		//Properties
		//////////////
		public string SocketName { get; set; }

		/// <summary>
		/// Returns m_bClosedSocket, the flag that Read, ReadData and WriteBytes set when an
		/// operation fails.
		/// </summary>
		public bool IsSocketDead { get { return(m_bClosedSocket); } }
		public const string STR_LOCALHOST = "127.0.0.1";
		public static bool EncryptionDisabled { get { return(false); } }

		//Constants
		/////////////
		protected const int DATA_TOO_HIGH = 4194304;
		protected const int TIMEOUT_STANDARD_READ = 10000;

		/// <summary>
		/// Chunk size for payload reads and writes, and the size of the receive header buffer.
		/// </summary>
		protected const int MTUSIZE = 1460;
		protected const int DATA_BUFF_MAX = MTUSIZE - HEADER_SIZE;           //max payload
		protected const int MAX_DATA_BLOCKS_WRITTEN_WITHOUT_RESPONSE = 44;   //wait for response after 44 blocks of data written
		/// <summary>
		/// Lengths and item ids are 3 bytes big-endian on the wire, covering 0 to 16,777,215.
		/// Larger values lose their high bits.
		/// </summary>
		public const int INT_SIZE = 3;
		protected const int HEADER_SIZE = 1 + INT_SIZE;   //cmd,int
		protected const int HEADER_INDEX_CMD = 0;         //cmd
		protected const int HEADER_INDEX_DATA_LENGTH = 1; //int

		////////////
		//CMDS
		protected const byte CMD_RSA_PUBLIC_KEY = 1;
		protected const byte CMD_SYM_KEY_ONE    = 2;
		protected const byte CMD_SYM_KEY_TWO    = 3;
		protected const byte CMD_SYM_IV			= 4;

		protected const byte CMD_REFRESH_ITEMS  = 17;
		protected const byte CMD_ADD_ITEM       = 18;
		protected const byte CMD_EDIT_ITEM      = 19;
		protected const byte CMD_REMOVE_ITEMS   = 20;
		protected const byte CMD_MOVE_ITEM_DOWN = 21;
		protected const byte CMD_RESET_ALL      = 22;
		protected const byte CMD_LIST_PEERS     = 23;
		protected const byte CMD_SHUTDOWN       = 24;
		protected const byte CMD_PASSWD         = 25;
		protected const byte CMD_CHAT_MSG       = 26;
		protected const byte CMD_CHAT_LOG       = 27;

		/// <summary>
		/// High bit of the command byte. Every command defined here is below 128, so ORing in this
		/// flag never turns one command into another.
		/// </summary>
		protected const byte COMPRESSION_BYTE_FLAG = 128;

		
		//Locals
		///////////
		private byte[] XFER_ACK = {0x13}; //acknowlegde byte for large packet transfer
		private const byte XFER_ACK_BYTE = 0x13;

		/// <summary>
		/// Holds the locally generated key pair and decrypts what the peer encrypted to us.
		/// </summary>
		private System.Security.Cryptography.RSACryptoServiceProvider m_zReaderRSA;
		/// <summary>
		/// Holds the peer's public key and encrypts what we send during the key exchange.
		/// </summary>
		private System.Security.Cryptography.RSACryptoServiceProvider m_zWriterRSA;

		private System.Security.Cryptography.RijndaelManaged m_zRijndael;
		private System.Security.Cryptography.ICryptoTransform m_zEncryptor;
		private System.Security.Cryptography.ICryptoTransform m_zDecryptor;

		protected System.Net.Sockets.NetworkStream m_zNetworkStream;
		protected Socket m_zSocket;

		/// <summary>
		/// Sized MTUSIZE, but only the first HEADER_SIZE bytes are filled. ReadHeader returns this
		/// same array, so a header's contents change on the next read.
		/// </summary>
		private byte[] m_arrayHeaderData = new byte[MTUSIZE];
		//headers are sent from other threads than the one reading, so they get a buffer of their own
		private byte[] m_arrayTransmitHeaderData = new byte[HEADER_SIZE];

		protected bool m_bClosedSocket = true;
		


		//Constructors and helpers
		////////////////////////////
		protected StatusSocket() {}

		//I/O
		///////
		/// <summary>
		/// read nLength bytes from socket in to byte buffer
		/// </summary>
		/// <returns>number of bytes read</returns>
		/// <exception cref="Exception">if a problem</exception>
		private int Read(byte[] arrayBuffer, int nOffset, int nLength)
		{
			// NetworkStream.Read may return fewer bytes than asked, so this loops until exactly
			// nLength bytes arrive. For example, a header may arrive as 1 byte and then 3. It
			// returns -1 on a bad range, a closed connection or an exception.
			int nTotalReadCount = 0;
			int nCurrentReadCount = 0;

			if((arrayBuffer.Length < (nLength + nOffset)) || (nLength < 0))
				return(-1);

			try
			{
				while(nTotalReadCount != nLength)
				{
					nCurrentReadCount = m_zNetworkStream.Read(arrayBuffer, (nOffset + nTotalReadCount), nLength - nTotalReadCount);
					nTotalReadCount += nCurrentReadCount;

					if(0 >= nCurrentReadCount) //Read returns zero when remote connection closes
					{
						m_bClosedSocket = true;
						nTotalReadCount = -1;
						break;
					}
				}
			}
			catch (Exception e)
			{
				Support.IO.Logger.AddLogLine(e.ToString());
				m_bClosedSocket = true;
				nTotalReadCount = -1;
			}

			return(nTotalReadCount);

		}//end Read

		/// <summary>
		/// Read the data portion of a packet
		/// </summary>
		/// <param name="arrayHeader">packet header info block, will be updated with decompress flag if required</param>
		/// <returns>byte array with data or null if an error</returns>
		protected byte[] ReadDataEncrypted(byte[] arrayHeader)
		{
			return(ReadDataEncrypted(arrayHeader, EncryptionType.Rijndael));
		}

		private byte[] ReadDataEncrypted(byte[] arrayHeader, EncryptionType eType)
		{
			byte[] arrayData;

			arrayData = ReadData(arrayHeader);
			if(null == arrayData)
				return(null);

			switch(eType)
			{
				case EncryptionType.RSA:
				{
					// The false argument selects PKCS#1 v1.5 padding rather than OAEP, matching
					// the Encrypt call in TransmitHeaderDataEncrypted.
					arrayData = m_zReaderRSA.Decrypt(arrayData, false);
					break;
				} //end EncryptionType.RSA

				case EncryptionType.Rijndael:
                {
					// The whole payload is decrypted first, and only then decompressed, because
					// the sender compressed before encrypting.
					arrayData = m_zDecryptor.TransformFinalBlock(arrayData, 0, arrayData.Length);
					if(StatusSocket.IsFlaggedAsCompressed(arrayHeader[HEADER_INDEX_CMD]))
					{
						arrayData = Support.IO.Compression.Decompress(arrayData, Support.IO.Compression.CompressionType.Deflate);
						// COMPRESSION_BYTE_FLAG ^ 0xFF is 0x7F, so command 147 (19 with the flag)
						// becomes 19 in the caller's header.
						arrayHeader[HEADER_INDEX_CMD] &= (StatusSocket.COMPRESSION_BYTE_FLAG^0xFF); //remove flag;
					}
					break;
				} //end EncryptionType.Rijndael

				case EncryptionType.None:
				{
					break;
				}
				default:
				{
					return(null);
				}

			} //end switch eType

			return(arrayData);
		}

		private byte[] ReadData(byte[] arrayHeader)
		{
			// The length is checked before anything is read. An oversized value marks the socket
			// closed and returns null.
			int nDataLength = ReadInt(arrayHeader, HEADER_INDEX_DATA_LENGTH);
			if(DATA_TOO_HIGH < nDataLength) //4mb arbitrary size limit
			{
				m_bClosedSocket = true;
				return(null);
			}
			int nDefaultTimeout = m_zNetworkStream.ReadTimeout;

			// The standard timeout applies only while the payload is read. Both the normal path
			// and the exception path restore the earlier value.
			m_zNetworkStream.ReadTimeout = TIMEOUT_STANDARD_READ;
			System.IO.MemoryStream memData = new System.IO.MemoryStream();
			byte[] arrayData;

			int nTotalReadCount = 0;
			int nCurrentReadCount = 0;

			try
			{
				int nMaxPacketSize = MTUSIZE;
				byte[] arrayReadBuffer = new byte[MTUSIZE];
				int nByteCount = 0;
				while(nTotalReadCount != nDataLength)
				{
					// Trims the last request. For a 3000-byte payload where each read fills its
					// request, the reads are 1460, 1460 and 80 bytes.
					if(nMaxPacketSize > (nDataLength - nTotalReadCount))
						nMaxPacketSize = (nDataLength - nTotalReadCount);

					nCurrentReadCount = m_zNetworkStream.Read(arrayReadBuffer, 0, nMaxPacketSize);
					
					nByteCount += nCurrentReadCount;
					// The reader's half of the acknowledgement: it sends one ack when its counter
					// equals the constant, pairing with the wait in TransmitHeaderData.
					if(MAX_DATA_BLOCKS_WRITTEN_WITHOUT_RESPONSE == nByteCount)
					{
						m_zNetworkStream.Write(XFER_ACK, 0, XFER_ACK.Length);
						nByteCount = 0;
					}

					memData.Write(arrayReadBuffer, 0, nCurrentReadCount);
					nTotalReadCount += nCurrentReadCount;

					if(0 >= nCurrentReadCount) //Read returns zero when remote connection closes
					{
						nTotalReadCount = -1;
						break;
					}
				}

				arrayData = memData.ToArray();
				memData.Close();

				m_zNetworkStream.ReadTimeout = nDefaultTimeout;
				// A connection that closes partway through yields null, never a truncated payload.
				return(-1 == nTotalReadCount ? null : arrayData); //cut off partway is no data
			}
			catch (Exception)
			{
				m_zNetworkStream.ReadTimeout = nDefaultTimeout;
				m_bClosedSocket = true;
				nTotalReadCount = -1;
			}

			return(null);
		}

		public byte[] ReadHeader()
		{
			// A header is returned only when all HEADER_SIZE bytes arrive. Otherwise the result is
			// null.
			if(StatusSocket.HEADER_SIZE == Read(m_arrayHeaderData, 0, StatusSocket.HEADER_SIZE))
			{
				return(m_arrayHeaderData);
			}

			return(null);
		}

		protected bool IsDataPending(byte[] arrayHeader)
		{
			if(StatusSocket.HEADER_SIZE > arrayHeader.Length)
				return(false);

			// Payload bytes follow this header only when the length field is above zero.
			return(0 < ReadInt(arrayHeader, HEADER_INDEX_DATA_LENGTH));
		}

		public void TransmitHeader(byte byCmd)
		{
			// Sends a header with length zero and no payload.
			SetHeader(byCmd);
			WriteBytes(m_arrayTransmitHeaderData, 0, StatusSocket.HEADER_SIZE);
		}
		
		/// <summary>
		/// Failures do not throw. The closed flag is set and false is returned.
		/// </summary>
		private bool WriteBytes(byte[] arrayBuffer, int nOffset, int nCount)
		{
			try
			{
				m_zNetworkStream.Write(arrayBuffer, nOffset, nCount);
				return(true);
			}
			catch (Exception)
			{
				//our socket died, the caller learns that nothing was sent
				m_bClosedSocket = true;
				return(false);
			}
		}

		/// <summary>
		/// send packet header and data encrypted
		/// </summary>
		/// <param name="byCmd">packet command</param>
		/// <param name="arrayData">byte array with data</param>
		/// <param name="nOffset">offset into data to start</param>
		/// <param name="nLength">number of bytes to send</param>
		/// <returns>true if ok</returns>
		protected bool TransmitHeaderDataEncrypted(byte byCmd, byte[] arrayData, int nOffset, int nLength)
		{
			return(TransmitHeaderDataEncrypted(byCmd, arrayData, nOffset, nLength, EncryptionType.Rijndael));
		}

		private bool TransmitHeaderDataEncrypted(byte byCmd, byte[] arrayData, int nOffset, int nLength, EncryptionType eType)
		{
			byte[] arrayEncryptedData	= null;
			byte[] arrayToEncrypt;
			byte[] arrayCompressedData;

			switch(eType)
			{
				case EncryptionType.RSA:
				{
					// RSA encrypts a copied slice in one block, so the payload must fit in what a
					// 2048-bit key accepts with PKCS#1 padding. The 16-byte IV and key halves fit.
					arrayToEncrypt = new byte[nLength];
					System.Array.Copy(arrayData, nOffset, arrayToEncrypt, 0, nLength);
					arrayEncryptedData = m_zWriterRSA.Encrypt(arrayToEncrypt, false);
					break;
				}

				case EncryptionType.Rijndael:
                {
					arrayCompressedData = null;
					// Already-flagged data, such as ProcessHeader's broadcasts, is not compressed
					// a second time.
					if(!IsFlaggedAsCompressed(byCmd))
					{
						arrayCompressedData = Compress(arrayData, nOffset, nLength, ref byCmd);
					}

					if(arrayCompressedData != null)
					{
						arrayEncryptedData = m_zEncryptor.TransformFinalBlock(arrayCompressedData, 0, arrayCompressedData.Length);
					}
					else
					{
						arrayEncryptedData = m_zEncryptor.TransformFinalBlock(arrayData, nOffset, nLength);
					}
						
					break;
				}

				case EncryptionType.None:
				{
					return(TransmitHeaderData(byCmd, arrayData, nOffset, nLength));
				}

			} //end switch eType

			return(TransmitHeaderData(byCmd, arrayEncryptedData, 0, arrayEncryptedData.Length));
		}

		/// <summary>
		/// Sends the header and then the payload in MTUSIZE pieces. Returns false if the range is
		/// invalid, a write fails, or the wrong acknowledgement byte comes back.
		/// </summary>
		private bool TransmitHeaderData(byte byCmd, byte[] arrayData, int nOffset, int nLength)
		{
			if(arrayData.Length < (nLength + nOffset))
			{
				return(false);
			}

			m_arrayTransmitHeaderData[HEADER_INDEX_CMD] = byCmd;
			WriteInt(m_arrayTransmitHeaderData, HEADER_INDEX_DATA_LENGTH, nLength);
			if(!WriteBytes(m_arrayTransmitHeaderData, 0, StatusSocket.HEADER_SIZE))
				return(false);

			// First chunk size: the full length when it is at most MTUSIZE, otherwise MTUSIZE.
			int nMaxPacketSize = MTUSIZE < nLength ? MTUSIZE : nLength;
			int nTotalWriteCount = 0;
			int nByteCount = 0;
			while(nTotalWriteCount < nLength)
			{
				if(!WriteBytes(arrayData, (nOffset + nTotalWriteCount), nMaxPacketSize))
					return(false);
				nByteCount += nMaxPacketSize;
				if(MAX_DATA_BLOCKS_WRITTEN_WITHOUT_RESPONSE == nByteCount)
				{
					// Waits up to the standard timeout for the reader's acknowledgement. Any other
					// byte aborts the send.
					int nDefaultTimeout = m_zNetworkStream.ReadTimeout;

					m_zNetworkStream.ReadTimeout = TIMEOUT_STANDARD_READ;

					if(StatusSocket.XFER_ACK_BYTE != m_zNetworkStream.ReadByte())
					{
						return(false);
					}

					m_zNetworkStream.ReadTimeout = nDefaultTimeout;
					nByteCount = 0;
				}

				nTotalWriteCount += nMaxPacketSize;

				// Shrinks the final chunk. After 2920 of 3000 bytes, 2920 + 1460 exceeds 3000, so
				// the next chunk is 80 bytes.
				if((nTotalWriteCount < nLength) && (nLength < (nTotalWriteCount + nMaxPacketSize))) //"last one"
				{
					nMaxPacketSize = (nLength - nTotalWriteCount);
				}

			}

			return(true);

		}

		private void SetHeader(byte byType)
		{
			SetHeaderAndLength(byType, 0);
		}

		private bool SetHeaderAndLength(byte byCmd, int nLength)
		{
			// Lengths over DATA_BUFF_MAX (1456) are refused and the buffer is left unchanged.
			if(DATA_BUFF_MAX < nLength)
			{
				return(false);
			}

			m_arrayTransmitHeaderData[HEADER_INDEX_CMD] = byCmd;
			WriteInt(m_arrayTransmitHeaderData, HEADER_INDEX_DATA_LENGTH, nLength);

			return true;
		}

		public static byte[] GetHeader(byte byCmd, int nLength)
		{
			// Builds a new array, unlike TransmitHeader's shared buffer. GetChatLog uses this to
			// embed headers inside a single payload.
			byte[] arrayData = new byte[StatusSocket.HEADER_SIZE];

			arrayData[HEADER_INDEX_CMD] = byCmd;
			WriteInt(arrayData, HEADER_INDEX_DATA_LENGTH, nLength);
			
			return(arrayData);
		}

		private static bool IsFlaggedAsCompressed(byte byCmd)
		{
			// True when the high bit is set. For example, 146 (18 + 128) is flagged and 18 is not.
			return(StatusSocket.COMPRESSION_BYTE_FLAG == (byCmd & StatusSocket.COMPRESSION_BYTE_FLAG));
		}

		
		/// <summary>
		/// Read all input data on socket to flush it
		/// </summary>
		public void FlushInputStream()
		{
			try
			{
				byte[] ignore = new byte[MTUSIZE];
				// Reads the Socket directly, bypassing the NetworkStream. After the socket is
				// drained, it waits 500 ms so bytes still in transit can be discarded too. It
				// stops once nothing more is available, and any exception ends the flush without
				// being reported.
				while(m_zSocket.Available > 0)
				{
					m_zSocket.Receive(ignore, 0, MTUSIZE, SocketFlags.None);
					if(m_zSocket.Available == 0)
					{
						System.Threading.Thread.Sleep(500);
					}
				}
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// convert byte array to int
		/// </summary>
		/// <param name="arrayBytes">bytes to convert</param>
		/// <param name="nOffset">offset into buffer</param>
		/// <returns>int value from byte array</returns>
		public static int ReadInt(byte[] arrayBytes, int nOffset)
		{
			// Big-endian 3-byte decode. Bytes 01 02 03 give 65536 + 512 + 3 = 66051.
			return((((int)arrayBytes[nOffset])   << 16) + 
					(((int)arrayBytes[nOffset+1])<< 8)  + 
					 ((int)arrayBytes[nOffset+2]));
		}

		/// <summary>
		/// convert int to byte array 
		/// </summary>
		/// <param name="arrayBytes">input</param>
		/// <param name="nOffset">offset into buffer</param>
		/// <param name="nValue">value to convert</param>
		public static void WriteInt(byte[] arrayBytes, int nOffset, int nValue)
		{
			// Keeps only the low 24 bits. 66051 is written as 01 02 03, and -1 is written as FF FF
			// FF, which ReadInt returns as 16,777,215.
			arrayBytes[nOffset]   = (byte)((nValue >> 16) & 0xFF);
			arrayBytes[nOffset+1] = (byte)((nValue >> 8) & 0xFF);
			arrayBytes[nOffset+2] = (byte)(nValue & 0xFF);
		}

		//Security
		////////////
		protected static System.Text.UnicodeEncoding s_zEncoder = new System.Text.UnicodeEncoding();

		//STEP1
		public bool ReadAndStoreRSA_Public_WriteKey()
		{
			byte[] headerdata;
			// Step one on the server side: the first packet must be CMD_RSA_PUBLIC_KEY. The public
			// key arrives as XML-serialized RSAParameters and is not encrypted.
			headerdata = ReadHeader();
			if(null == headerdata || StatusSocket.CMD_RSA_PUBLIC_KEY != headerdata[HEADER_INDEX_CMD])
				return(false);

			byte[] ser_rsa_key =  null;
			ser_rsa_key = ReadData(headerdata);
			if(null == ser_rsa_key)
				return(false);
			m_zWriterRSA = new System.Security.Cryptography.RSACryptoServiceProvider();
			System.Security.Cryptography.RSAParameters param = new System.Security.Cryptography.RSAParameters();
			System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(param.GetType());
			System.IO.MemoryStream stream = new System.IO.MemoryStream(ser_rsa_key);
			param = (System.Security.Cryptography.RSAParameters)writer.Deserialize(stream);
			m_zWriterRSA.ImportParameters(param);
			
			return(true);
			
		}
		//STEP2
		public void GenerateAndSendRSA_Public_ReadKey()
		{
			// Exports only the public half (false), so the private key never leaves this object.
			// The key is sent unencrypted because no shared secret exists yet.
			m_zReaderRSA = new System.Security.Cryptography.RSACryptoServiceProvider(2048);
		    System.Security.Cryptography.RSAParameters param = m_zReaderRSA.ExportParameters(false);
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(param.GetType());
			writer.Serialize(stream, param);
			stream.Seek(0, System.IO.SeekOrigin.Begin);
			byte[] ser_rsa_key = stream.ToArray();

			TransmitHeaderData(StatusSocket.CMD_RSA_PUBLIC_KEY, ser_rsa_key, 0, ser_rsa_key.Length);		
		}
		
		//STEP3
		public bool ReadAndStoreRijndaelKeyIV()
		{
			// Expects exactly the IV, key one and key two, in that order, each decrypting to 16
			// bytes. The two halves are joined into a 32-byte key, and any deviation returns false
			// before the transforms are created.
			m_zRijndael = new System.Security.Cryptography.RijndaelManaged();
			byte[] key_iv =  null;
			
			byte[] headerdata;
			
			//IV
			headerdata = ReadHeader();
			if(null == headerdata || StatusSocket.CMD_SYM_IV != headerdata[HEADER_INDEX_CMD])
				return(false);

			key_iv = ReadDataEncrypted(headerdata, EncryptionType.RSA);
			if(null == key_iv || 16 != key_iv.Length)
				return(false);
			m_zRijndael.IV = key_iv;

			System.IO.MemoryStream cat_keys_stream = new System.IO.MemoryStream();
			//ONE
			headerdata = ReadHeader();
			if(null == headerdata || StatusSocket.CMD_SYM_KEY_ONE != headerdata[HEADER_INDEX_CMD])
				return(false);
			key_iv = ReadDataEncrypted(headerdata, EncryptionType.RSA);
			if(null == key_iv || 16 != key_iv.Length)
				return(false);
			cat_keys_stream.Write(key_iv, 0, key_iv.Length);
	
			//TWO
			headerdata = ReadHeader();
			if(null == headerdata || StatusSocket.CMD_SYM_KEY_TWO != headerdata[HEADER_INDEX_CMD])
				return(false);
			key_iv = ReadDataEncrypted(headerdata, EncryptionType.RSA);
			if(null == key_iv || 16 != key_iv.Length)
				return(false);
			cat_keys_stream.Write(key_iv, 0, key_iv.Length);

			m_zRijndael.Key = cat_keys_stream.ToArray();

			m_zEncryptor = m_zRijndael.CreateEncryptor();
			m_zDecryptor = m_zRijndael.CreateDecryptor();

			return(true);
		}

		public void GenerateAndSendRijndaelKeyIV()
		{
			m_zRijndael = new System.Security.Cryptography.RijndaelManaged();
			// A new IV and key are made for each connection. The key is split into bytes 0-15 and
			// 16-31, which relies on RijndaelManaged's default 256-bit key. The IV is sent first,
			// in the order ReadAndStoreRijndaelKeyIV reads them.
			m_zRijndael.GenerateIV();
			m_zRijndael.GenerateKey();

			m_zEncryptor = m_zRijndael.CreateEncryptor();
			m_zDecryptor = m_zRijndael.CreateDecryptor();
			
			TransmitHeaderDataEncrypted(StatusSocket.CMD_SYM_IV, m_zRijndael.IV, 0, m_zRijndael.IV.Length, EncryptionType.RSA);
			TransmitHeaderDataEncrypted(StatusSocket.CMD_SYM_KEY_ONE, m_zRijndael.Key, 0, 16, EncryptionType.RSA);
			TransmitHeaderDataEncrypted(StatusSocket.CMD_SYM_KEY_TWO, m_zRijndael.Key, 16, 16, EncryptionType.RSA);
		}

		protected byte[] Compress(byte[] arrayData, int nOffset, int nLength, ref byte byCmd)
		{
			// Payloads under 150 bytes are sent as they are.
			if(150 > nLength)
			{   //data not large enough, dont compress
				return(null); //do not compress
			}

			byte[] arrayCompress = Support.IO.Compression.Compress(arrayData, nOffset, nLength, Support.IO.Compression.CompressionType.Deflate);
			// The Deflate output is kept only when it is shorter than arrayData.Length, and then
			// the flag is ORed into byCmd. A null return means the caller sends the original
			// bytes.
			if(arrayCompress.Length < arrayData.Length)
			{
				byCmd |= StatusSocket.COMPRESSION_BYTE_FLAG; //mark as compressed
				return(arrayCompress);
			}

			return(null); //no compression
		}

	} //end class StatusSocket

} //end namespace
