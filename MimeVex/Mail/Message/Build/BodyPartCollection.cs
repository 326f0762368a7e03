namespace MimeVex.Mail.Message.Build
{
	
	/// <summary> 
	/// Contains a collection of BodyPart objects
	/// </summary>
	public class BodyPartCollection:MimeVex.Mail.Common.Collection
	{
		/// <summary>
		/// Parts are kept in the order added, and the message is built in that order.
		/// </summary>
		public void  Add(BodyPart BodyPartObj)
		{
			pArray.Add(BodyPartObj);
		}
		
		/// <summary> Creates a new BodyPart object with the specified setting
		/// and wraps it inside the CollectionBase
		/// 
		/// The default format is Plain and the default encoding is QuotedPrintable
		/// </summary>
		/// <param name="Body">
		/// The body content
		/// </param>
		public void  Add(System.String Body)
		{
			// Default: plain text, quoted-printable.
			Add(Body, BodyPartFormat.Plain, BodyPartEncoding.QuotedPrintable);
		}
		
		/// <summary> Creates a new BodyPart object with the specified setting
		/// and wraps it inside the CollectionBase
		/// </summary>
		/// <param name="Body">
		/// The body content
		/// </param>
		/// <param name="Format">
		/// The format of the body content
		/// </param>
		public void  Add(System.String Body, BodyPartFormat Format)
		{
			// The format is chosen by the caller; the encoding stays quoted-printable.
			Add(Body, Format, BodyPartEncoding.QuotedPrintable);
		}
		
		/// <summary> Creates a new BodyPart object with the specified setting
		/// and wraps it inside the CollectionBase
		/// </summary>
		/// <param name="Body">The body content
		/// </param>
		/// <param name="Format">The format (Plain,HTML) of the body content
		/// </param>
		/// <param name="Encoding">The encoding type (Base64,QuotedPrintable) of the body content
		/// </param>
		public void  Add(System.String Body, BodyPartFormat Format, BodyPartEncoding Encoding)
		{
			// Every string overload ends here, so a change to BodyPart construction affects all of
			// them.
			pArray.Add(new BodyPart(Body, Format, Encoding));
		}

        /// <summary>
        /// Throws if index is outside 0..Count-1.
        /// </summary>
        public BodyPart this[int index]
        {
            get
            {
                return ((BodyPart)pArray[index]);
            }
        }
	}
}
