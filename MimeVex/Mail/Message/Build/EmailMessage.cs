namespace MimeVex.Mail.Message.Build
{
	/// <summary>
	/// A message to send: its addresses, subject, body parts, items, attachments and custom headers.
	/// </summary>
	public class EmailMessage
	{
		private string to_;
		private string from_;
		private string subject_;
		private BodyPartCollection bodyParts_ = new BodyPartCollection();
		private BodyPartItemCollection bodyPartItems_ = new BodyPartItemCollection();
		private AttachmentCollection attachments_ = new AttachmentCollection();
		private CustomHeaderCollection customHeaders_ = new CustomHeaderCollection();

		/// <summary>
		/// to may list several addresses separated by commas; bodyText becomes the first body part.
		/// </summary>
		public EmailMessage(string to, string from, string subject, string bodyText, BodyPartFormat format)
		{
			to_ = to;
			from_ = from;
			subject_ = subject;
			bodyParts_.Add(bodyText, format);
		}

		public BodyPartCollection BodyParts
		{
			get { return bodyParts_; }
		}

		public BodyPartItemCollection BodyPartItems
		{
			get { return bodyPartItems_; }
		}

		public AttachmentCollection Attachments
		{
			get { return attachments_; }
		}

		public CustomHeaderCollection CustomHeaders
		{
			get { return customHeaders_; }
		}

		/// <summary>
		/// The message in the MIME form that is sent or written.
		/// </summary>
		internal MimeMessage ToMimeMessage(int i)
		{
			MimeMessage m = new MimeMessage(subject_, bodyParts_, bodyPartItems_, attachments_, customHeaders_);
			m.From.Add(new Addressee(from_.Trim()));
			foreach(string address in to_.Split(','))
				m.Recipients.Add(new Addressee(address.Trim()));
			return m;
		}
	}
}
