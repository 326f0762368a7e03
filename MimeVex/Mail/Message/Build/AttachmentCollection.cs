namespace MimeVex.Mail.Message.Build
{

	/// <summary>
	/// Contains a collection of Attachment objects
	/// 
	/// </summary>
	public class AttachmentCollection: MimeVex.Mail.Common.Collection
	{
		
		/// <summary>
		/// The attachment is stored as given; null is not rejected.
		/// </summary>
		public void  Add(Attachment a)
		{
			pArray.Add(a);
		}
		
		/// <summary> Creates a new Attachment object with the specified attributes
		/// and wraps it inside the CollectionBase
		/// 
		/// </summary>
		/// <param name="filename">File to be attached
		/// </param>
		public void  Add(System.String filename)
		{
			// The file is not opened here, so a missing file is not detected at this point.
			pArray.Add(new Attachment(filename));
		}
		
		/// <summary> Creates a new Attachment object with the specified attributes
		/// and wraps it inside the CollectionBase
		/// 
		/// </summary>
		/// <param name="filename">File to be attached
		/// </param>
		/// <param name="displayName">The name to be displayed in the message
		/// </param>
		public void  Add(System.String filename, System.String displayName)
		{
			// displayName changes only the name shown to the recipient; the file is read from
			// filename.
			pArray.Add(new Attachment(filename, displayName));
		}
		
        public Attachment this[int index]
        {
            get
            {
                return ((Attachment)pArray[index]);
            }
        }
	}
}
