using System;
using System.Globalization;
using System.IO;
using System.Text;
using MimeVex.Mail.Smtp;

namespace MimeVex.Mail.Message.Build
{
	[Flags]
	internal enum OptionFlags
	{
		None = 0,
		/// <summary>Leaves the AUTH= parameter out of MAIL FROM.</summary>
		NoAuthInFrom = 1
	}

	internal class AddresseeCollection : MimeVex.Mail.Common.Collection
	{
		public void Add(Addressee a)
		{
			pArray.Add(a);
		}
	}

	/// <summary>
	/// A message in MIME form. Text goes out in UTF-8, quoted-printable or base64 as each part asks,
	/// files in base64, header text as RFC 2047 encoded words; every line is ASCII and none starts
	/// with '.', so none reads as the end of the DATA.
	/// </summary>
	internal class MimeMessage
	{
		private const string Boundary = "----=_MimeVex_Part_0";
		private string subject_;
		private BodyPartItemCollection items_;
		private CustomHeaderCollection headers_;

		public AddresseeCollection From = new AddresseeCollection();
		public AddresseeCollection Recipients = new AddresseeCollection();
		public BodyPartCollection BodyParts;
		public AttachmentCollection Attachments;
		public OptionFlags Options = OptionFlags.None;

		public MimeMessage(string subject, BodyPartCollection bodyParts, BodyPartItemCollection items, AttachmentCollection attachments, CustomHeaderCollection headers)
		{
			subject_ = subject;
			BodyParts = bodyParts;
			items_ = items;
			Attachments = attachments;
			headers_ = headers;
		}

		/// <summary>
		/// One body part alone makes a single-part message; anything more a multipart/mixed one.
		/// </summary>
		private bool Multipart
		{
			get { return BodyParts.Count + items_.Count + Attachments.Count > 1; }
		}

		public void WriteHeaders(ISMTPTransport proto, object status)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("From: " + List(From) + "\r\n");
			sb.Append("To: " + List(Recipients) + "\r\n");
			sb.Append("Subject: " + Word(subject_) + "\r\n");
			DateTime now = DateTime.Now;
			string zone = now.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", "");
			sb.Append("Date: " + now.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + zone + "\r\n");
			sb.Append("MIME-Version: 1.0\r\n");
			foreach(CustomHeader h in headers_)
				sb.Append(h.name_ + ": " + Word(h.value_) + "\r\n");
			if(Multipart)
				sb.Append("Content-Type: multipart/mixed; boundary=\"" + Boundary + "\"\r\n");
			proto.send(sb.ToString(), true);
		}

		public void WriteBody(ISMTPTransport proto, object status, ref long bytecount, int i)
		{
			StringBuilder sb = new StringBuilder();
			if(!Multipart)
			{
				foreach(BodyPart p in BodyParts)
					Part(sb, p);
			}
			else
			{
				sb.Append("\r\nThis is a multi-part message in MIME format.\r\n");
				foreach(BodyPart p in BodyParts)
				{
					sb.Append("\r\n--" + Boundary + "\r\n");
					Part(sb, p);
				}
				foreach(BodyPartItem item in items_)
				{
					sb.Append("\r\n--" + Boundary + "\r\n");
					string name = Word(Path.GetFileName(item.filename_));
					sb.Append("Content-Type: application/octet-stream; name=\"" + name + "\"\r\n");
					sb.Append("Content-ID: <" + item.contentID_ + ">\r\n");
					sb.Append("Content-Disposition: inline; filename=\"" + name + "\"\r\n");
					File(sb, item.filename_);
				}
				foreach(Attachment a in Attachments)
				{
					sb.Append("\r\n--" + Boundary + "\r\n");
					string name = Word(a.displayName_);
					sb.Append("Content-Type: application/octet-stream; name=\"" + name + "\"\r\n");
					sb.Append("Content-Disposition: attachment; filename=\"" + name + "\"\r\n");
					File(sb, a.filename_);
				}
				sb.Append("\r\n--" + Boundary + "--\r\n");
			}
			proto.send(sb.ToString(), true);
			bytecount += sb.Length;
		}

		/// <summary>
		/// Writes the message to a file, as it would be sent.
		/// </summary>
		public void Serialize(string path)
		{
			NotSSLFiler filer = new NotSSLFiler();
			filer.SetFilename(path);
			try
			{
				long count = 0;
				WriteHeaders(filer, null);
				WriteBody(filer, null, ref count, 0);
			}
			finally
			{
				filer.Close();
			}
		}

		private static string List(AddresseeCollection addresses)
		{
			StringBuilder sb = new StringBuilder();
			foreach(Addressee a in addresses)
				sb.Append((sb.Length > 0 ? ", " : "") + a.EmailAddress);
			return sb.ToString();
		}

		/// <summary>
		/// Text with anything but printable ASCII becomes one RFC 2047 encoded word.
		/// </summary>
		private static string Word(string text)
		{
			foreach(char c in text)
				if(c < 32 || c > 126)
					return "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) + "?=";
			return text;
		}

		private static void Part(StringBuilder sb, BodyPart p)
		{
			sb.Append("Content-Type: text/" + (p.format_ == BodyPartFormat.HTML ? "html" : "plain") + "; charset=utf-8\r\n");
			if(p.encoding_ == BodyPartEncoding.Base64)
			{
				sb.Append("Content-Transfer-Encoding: base64\r\n\r\n");
				sb.Append(Base64(Encoding.UTF8.GetBytes(p.body_)));
			}
			else
			{
				sb.Append("Content-Transfer-Encoding: quoted-printable\r\n\r\n");
				sb.Append(QuotedPrintable(p.body_) + "\r\n");
			}
		}

		private static void File(StringBuilder sb, string filename)
		{
			sb.Append("Content-Transfer-Encoding: base64\r\n\r\n");
			sb.Append(Base64(System.IO.File.ReadAllBytes(filename)));
		}

		private static string Base64(byte[] bytes)
		{
			return Convert.ToBase64String(bytes, Base64FormattingOptions.InsertLineBreaks) + "\r\n";
		}

		/// <summary>
		/// RFC 2045 quoted-printable of the UTF-8 text: lines of at most 76 characters, line breaks
		/// kept as CRLF, and a '.' that would start a line encoded as =2E.
		/// </summary>
		internal static string QuotedPrintable(string text)
		{
			StringBuilder sb = new StringBuilder();
			string[] lines = text.Replace("\r\n", "\n").Split('\n');
			for(int l = 0; l < lines.Length; l++)
			{
				if(l > 0)
					sb.Append("\r\n");
				byte[] bytes = Encoding.UTF8.GetBytes(lines[l]);
				int column = 0;
				for(int i = 0; i < bytes.Length; i++)
				{
					byte b = bytes[i];
					bool plain = (b > 32 && b < 127 && b != '=') || ((b == ' ' || b == '\t') && i < bytes.Length - 1);
					string s = plain ? ((char)b).ToString() : "=" + b.ToString("X2");
					if(column + s.Length > 75)
					{
						sb.Append("=\r\n");
						column = 0;
					}
					if(s == "." && column == 0)
						s = "=2E";
					sb.Append(s);
					column += s.Length;
				}
			}
			return sb.ToString();
		}
	}
}
