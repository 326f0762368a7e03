/*
 * Encrypts and decrypts strings with DES, using a key and IV taken from a SHA-1 hash of the stored
 * password digest. encyrpt turns the text into UTF-16 bytes, encrypts them and returns Base64.
 * decyrpt reverses these steps, so both calls need the same password.
 */
using System;
using System.Resources;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.Caching;

/*
 *加解密程式模組
 *
 */


namespace MimeVex.Common
{
	public class encryption
	{
		//預設祕鑰
		private string Password;

		/// <summary>
		/// 要加密的祕鑰
		/// </summary>
		[Category("Appearance"),
			Browsable (false),
			Bindable (true)
		]	

		public string PasswordString
		{
			set
			{
				// The value kept is the SHA-1 hex digest of the given text, so Generatekey hashes
				// this digest a second time rather than the raw text.
				Password=FormsAuthentication.HashPasswordForStoringInConfigFile(value,"sha1");
			}
		}

		/// <summary>
		/// 初始化，假如沒有設定祕鑰，使用預設祕鑰
		/// </summary>
		public encryption()
		{
			Password=FormsAuthentication.HashPasswordForStoringInConfigFile("default","sha1");
		}

		/// <summary>
		/// 產生祕鑰
		/// </summary>
		private void Generatekey(string password, int blocksize, out byte[] key, out byte[] iv)
		{
			byte[] pbytes = System.Text.Encoding.ASCII.GetBytes(password);
			SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
			// For DES the block size is 64 bits, so size is 8: the key takes hash bytes 0 to 7 and
			// the IV takes bytes 8 to 15 of the 20-byte SHA-1 hash.
			int size = blocksize / 8;
			key = new byte[size];
			iv = new byte[size];
			byte[] hashbytes = sha1.ComputeHash(pbytes);
			for(int i=0; i<=(size-1); i++)
			{
				key[i] = hashbytes[i];
			}
			for(int  i = size ;i<=size*2-1;i++)
			{
				iv[i-size] = hashbytes[i];
			}
		}

		/// <summary>
		/// 加密方法
		/// </summary>
		public string  encyrpt(string sStr)
		{
			string sPassword=this.Password;
			byte[] bIn = System.Text.Encoding.Unicode.GetBytes(sStr);
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			byte[] key;
			byte[] iv;
			Generatekey(sPassword, des.BlockSize, out key, out iv);
			des.Key=key;
			des.IV=iv;
			MemoryStream ms = new MemoryStream();
			CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
			// Input goes in chunks of at most 4096 bytes. An empty string writes nothing, yet
			// FlushFinalBlock still adds one padding block.
			for(int i = 0; i<=bIn.Length-1;i+=4096)
			{
				cs.Write(bIn, i, Math.Min(4096, bIn.Length-i));
               
			}
			cs.FlushFinalBlock();
			byte[] bOut = new byte[ms.Length];
			ms.Seek(0, SeekOrigin.Begin);
			ms.Read(bOut, 0, bOut.Length);
			cs.Close();
			ms.Close();
			return Convert.ToBase64String(bOut);
		}

		/// <summary>
		/// 解密方法
		/// </summary>
		public string  decyrpt(string sStr)
		{
			string sPassword=this.Password;
			// The input must be Base64 made by encyrpt with the same password; other input can
			// make FromBase64String or FlushFinalBlock throw.
			byte[] bIn = Convert.FromBase64String(sStr);
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			byte[] key;
			byte[] iv;
			Generatekey(sPassword, des.BlockSize, out key, out iv);
			des.Key=key;
			des.IV=iv;
			MemoryStream ms = new MemoryStream();
			CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
			for(int i = 0; i<=bIn.Length-1;i+=4096)
			{
				cs.Write(bIn, i, Math.Min(4096, bIn.Length-i));
              
			}
			cs.FlushFinalBlock();
			byte[] bOut = new byte[ms.Length];
			ms.Seek(0, SeekOrigin.Begin);
			ms.Read(bOut, 0, bOut.Length);
			cs.Close();
			ms.Close();
			return System.Text.Encoding.Unicode.GetString(bOut);
		}
}
}
