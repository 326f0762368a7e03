using System;
using System.IO;
using System.Text;

namespace MimeVex.Mail.Smtp
{
	internal class Utils
	{
		public static string base64(string text)
		{
			return Convert.ToBase64String(Encoding.Default.GetBytes(text));
		}

		public static string trim(string address)
		{
			return address.Trim();
		}

		/// <summary>
		/// Sends a file's lines as they are, but for the dot-stuffing of lines that start with '.',
		/// so no line reads as the end of the data; adds the bytes sent to count.
		/// </summary>
		public static void sendFile(string filename, ISMTPTransport proto, object status, ref long count, int flags)
		{
			byte[] data = File.ReadAllBytes(filename);
			MemoryStream stuffed = new MemoryStream(data.Length + 16);
			for(int i = 0; i < data.Length; i++)
			{
				if(data[i] == '.' && (i == 0 || data[i - 1] == '\n'))
					stuffed.WriteByte((byte)'.');
				stuffed.WriteByte(data[i]);
			}
			count += proto.send(stuffed.GetBuffer(), (int)stuffed.Length);
		}
	}
}
