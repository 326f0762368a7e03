using MimeVex.Mail.Common;

namespace MimeVex.Mail.Imap
{
	/// <summary> 
	/// A class for storing a collection of ValuePair objects.
	/// </summary>
	public class ValuePairCollection:Collection
	{
		public void  Add(ValuePair a)
		{
			// Items are kept in insertion order and no duplicate check is made.
			pArray.Add(a);
		}
		public ValuePair this[int i]
		{
			get
			{
				return (ValuePair) (pArray[i]);
			}
		}
	}
}
