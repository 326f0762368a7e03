namespace MimeVex.Mail.Message.Build
{

	/// <summary>
	/// Contains a collection of CustomHeader objects.
	/// </summary>
	public class CustomHeaderCollection:MimeVex.Mail.Common.Collection
	{ 
		/// <summary>
		/// Headers are stored in insertion order, and a repeated name is added again rather than
		/// replaced.
		/// </summary>
		public void  Add(CustomHeader header)
		{
			pArray.Add(header);
		}
		
		/// <summary>
		/// Creates a new CustomHeader object to be added in the message
		/// </summary>
		/// <param name="Name">
		/// The name of the header
		/// </param>
		/// <param name="Value">
		/// The value of the header
		/// </param>
		public void  Add(System.String Name, System.String Value)
		{
			// Name and value are passed on without any validation.
			pArray.Add(new CustomHeader(Name, Value));
		}
		
		public CustomHeader this[int index]
		{
			get
			{
				return (CustomHeader) (pArray[index]);
			}
		}
	}
}
