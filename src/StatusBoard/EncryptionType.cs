/*
 * Encryption choices: none, RSA or Rijndael.
 */
namespace StatusBoard
{
	public enum EncryptionType
	{
		None,
		RSA,
		Rijndael
	}
}
