using System.Collections;

namespace MimeVex.Mail.Common
{
	/// <summary>
	/// Defines a collection class which returns an IEnumerator for use
	/// in 'foreach' loops and anything else that uses IEnumerator
	/// </summary>
	public abstract class Collection : IEnumerable, IEnumerator
	{
		protected ArrayList pArray; // Holds the actual collection
		private int pos_;			// Holds the current position in the collection

		// Construct a new empty collection
		public Collection()
		{
			pArray = new ArrayList();
			pos_ = -1;
		}
		public void Clear()
		{
		pArray.Clear();
		}
		public int Count
		{
			get
			{
				return pArray.Count;
			}
		}
		public System.Data.DataSet GetAsDataSet()
		{
			return null;
		}
		// Return an IEnumerator compatible object (we implement
		// IEnumerator so we'll just return ourselves)
		public virtual IEnumerator GetEnumerator()
		{
			// The collection is its own enumerator, so every loop shares this one position; a
			// nested loop over the same instance restarts the outer loop's cursor.
			pos_ = -1;
			return this;
		}
		public object GetLastItem()
		{
			// Null means either empty or a stored null item.
			if(pArray.Count == 0)
				return null;
			return pArray[pArray.Count - 1];
		}
		// Implement the IEnumerator interface
		public object Current
		{
			get
			{
				// Throws ArgumentOutOfRangeException before the first MoveNext or after the last.
				return pArray[pos_];
			}
		}
		// Implement the IEnumerator interface
		public virtual bool MoveNext()
		{
			if(pos_ < pArray.Count - 1)
			{
				pos_++;
				return true;
			}
			// Rewinding at the end lets the next foreach start over.
			pos_ = -1;
			return false;
		}
		public void Remove(object Obj)
		{
			pArray.Remove(Obj);
		}
		// Implement the IEnumerator interface
		public virtual void Reset()
		{
			pos_ = -1;
		}
	}
}
