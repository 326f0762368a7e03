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
		/// <summary>
		/// One table: a column per public property and public instance field of the items' class
		/// (the type the collection's indexer gives), a row per item.
		/// </summary>
		public System.Data.DataSet GetAsDataSet()
		{
			System.Reflection.PropertyInfo indexer = GetType().GetProperty("Item", new System.Type[] { typeof(int) });
			System.Type type = indexer != null ? indexer.PropertyType : typeof(object);
			System.Data.DataTable table = new System.Data.DataTable(type.Name);
			ArrayList properties = new ArrayList();
			foreach(System.Reflection.PropertyInfo p in type.GetProperties())
			{
				if(p.GetIndexParameters().Length > 0)
					continue;
				properties.Add(p);
				table.Columns.Add(p.Name, System.Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
			}
			System.Reflection.FieldInfo[] fields = type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
			foreach(System.Reflection.FieldInfo f in fields)
				table.Columns.Add(f.Name, System.Nullable.GetUnderlyingType(f.FieldType) ?? f.FieldType);
			foreach(object item in pArray)
			{
				System.Data.DataRow row = table.NewRow();
				foreach(System.Reflection.PropertyInfo p in properties)
					row[p.Name] = p.GetValue(item, null) ?? System.DBNull.Value;
				foreach(System.Reflection.FieldInfo f in fields)
					row[f.Name] = f.GetValue(item) ?? System.DBNull.Value;
				table.Rows.Add(row);
			}
			System.Data.DataSet set = new System.Data.DataSet();
			set.Tables.Add(table);
			return set;
		}
		// Return an IEnumerator compatible object: each loop gets its own, so a nested loop
		// over the same instance leaves the outer loop's place alone
		public virtual IEnumerator GetEnumerator()
		{
			return pArray.GetEnumerator();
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
			// Rewinding at the end lets the next walk with MoveNext start over.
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
