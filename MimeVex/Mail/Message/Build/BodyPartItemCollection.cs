namespace MimeVex.Mail.Message.Build
{
	
	/// <summary>
	/// Contains a collection of BodyPartItem objects
	/// 
	/// </summary>
	public class BodyPartItemCollection:MimeVex.Mail.Common.Collection
	{
		public void  Add(BodyPartItem BodyPartItemObj)
		{
			pArray.Add(BodyPartItemObj);
		}
		
		/// <summary> Creates a new BodyPartItem object with the specified filename
		/// and wraps it inside the CollectionBase.
		/// </summary>
		/// <param name="Filename">The source filename of the Image
		/// </param>
		/// <param name="ContentID">The ContentID of the Image
		/// </param>
		public void  Add(System.String Filename, System.String ContentID)
		{
			// The ContentID should match the cid reference used in the HTML body part; uniqueness
			// is not checked.
			pArray.Add(new BodyPartItem(Filename, ContentID));
		}
		
		public BodyPartItem this[int index]
		{
			get
			{
				return (BodyPartItem) (pArray[index]);
			}
		}
	}
}
