using System;
using System.Security.Cryptography;

namespace MimeVex.Mail.Encryption.Security.Cryptography
{
	/// <summary>
	/// Keyed hashing for message authentication (RFC 2104) over any hash algorithm with 64-byte
	/// blocks, such as MD5 for CRAM-MD5.
	/// </summary>
	public class HMAC
	{
		private const int BlockSize = 64;
		private HashAlgorithm hash_;
		private byte[] key_;

		public HMAC(HashAlgorithm hash, byte[] key)
		{
			hash_ = hash;
			// A key longer than a block is hashed first; a shorter one is padded with zeros.
			key_ = new byte[BlockSize];
			byte[] k = key.Length > BlockSize ? hash.ComputeHash(key) : key;
			Array.Copy(k, key_, k.Length);
		}

		public byte[] ComputeHash(byte[] data)
		{
			byte[] inner = new byte[BlockSize + data.Length];
			byte[] outer = new byte[BlockSize + hash_.HashSize / 8];
			for(int i = 0; i < BlockSize; i++)
			{
				inner[i] = (byte)(key_[i] ^ 0x36);
				outer[i] = (byte)(key_[i] ^ 0x5C);
			}
			data.CopyTo(inner, BlockSize);
			hash_.ComputeHash(inner).CopyTo(outer, BlockSize);
			return hash_.ComputeHash(outer);
		}
	}
}
