namespace MimeVex.Mail.Message.Build
{
	public enum BodyPartFormat
	{
		Plain,
		HTML
	}

	public enum BodyPartEncoding
	{
		QuotedPrintable,
		Base64
	}

	/// <summary>
	/// One e-mail address of a message.
	/// </summary>
	public class Addressee
	{
		private string emailAddress_;

		public Addressee(string emailAddress)
		{
			emailAddress_ = emailAddress;
		}

		public string EmailAddress
		{
			get { return emailAddress_; }
		}
	}

	/// <summary>
	/// A text part of the message body, sent in UTF-8.
	/// </summary>
	public class BodyPart
	{
		internal string body_;
		internal BodyPartFormat format_;
		internal BodyPartEncoding encoding_;

		public BodyPart(string body, BodyPartFormat format, BodyPartEncoding encoding)
		{
			body_ = body;
			format_ = format;
			encoding_ = encoding;
		}
	}

	/// <summary>
	/// A file shown inside the body, such as an image an HTML part refers to as "cid:ContentID".
	/// </summary>
	public class BodyPartItem
	{
		internal string filename_;
		internal string contentID_;

		public BodyPartItem(string filename, string contentID)
		{
			filename_ = filename;
			contentID_ = contentID;
		}
	}

	/// <summary>
	/// A file attached to the message under its display name.
	/// </summary>
	public class Attachment
	{
		internal string filename_;
		internal string displayName_;

		public Attachment(string filename) : this(filename, System.IO.Path.GetFileName(filename))
		{
		}

		public Attachment(string filename, string displayName)
		{
			filename_ = filename;
			displayName_ = displayName;
		}
	}

	/// <summary>
	/// A header line of the caller's own.
	/// </summary>
	public class CustomHeader
	{
		internal string name_;
		internal string value_;

		public CustomHeader(string name, string value)
		{
			name_ = name;
			value_ = value;
		}
	}
}
