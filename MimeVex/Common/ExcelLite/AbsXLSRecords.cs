namespace MimeVex.Common.ExcelLite {
	
	using System;
	using System.IO;
	using System.Collections;

	/// <summary>
	/// This class contains the functionality to manage a collection of AbsXLSRec objects.
	/// </summary>
	internal class AbsXLSRecords : IEnumerable {

		private ArrayList records = new ArrayList();

		/// <summary>
		/// Constructor.
		/// </summary>
		public AbsXLSRecords() {
		}

		/// <summary>
		/// Adds a new record.
		/// </summary>
		/// <param name="record">The new AbsXLSRec.</param>
		/// <returns>The index of the newly added record.</returns>
		public Int32 Add(AbsXLSRec record) {
			// Returns the zero-based position of the record, which matches the indexer.
			return records.Add(record);
		}

		/// <summary>
		/// Returns an enumerator for the collection of AbsXLSRec, so the  records can be enumerated using the "foreach" idiom.
		/// </summary>
		public IEnumerator GetEnumerator() {
			return records.GetEnumerator();
		}

		/// <summary>
		/// Proceeds binary reading of the document until the end of file.
		/// </summary>
		/// <param name="br">The BinaryReader, opened on the stream we will be reading from.</param>
		/// <param name="operationInfo">Additional information about current IO operation.</param>
		public void Read(BinaryReader br, IoOperationInfo operationInfo) {
			AbsXLSRec record = null;
			// Reading stops at end of stream, or as soon as AbsXLSRec.Read returns null; records
			// added before that point are kept.
			while (br.PeekChar() != -1) {
				// The record read on the previous step is passed back in, and is null on the first
				// call.
				record = AbsXLSRec.Read(br, record, operationInfo);
				if (record == null) return;
				Add(record);
			}
		}

		/// <summary>
		/// Sets the document's records addresses.
		/// </summary>
		public void SetRecordAddresses() {

			// Each address is the sum of the sizes of all records before it, in enumeration order.
			// For example, sizes 4, 10 and 6 give addresses 0, 4 and 14.
			Int32 OffsetAcc = 0;
			foreach (AbsXLSRec rec in this) {
				rec.Address = OffsetAcc;
				OffsetAcc += rec.Size;
			}
		}

		/// <summary>
		/// Lets all records to write their data into the specified BinaryWriter.
		/// </summary>
		/// <param name="bw">The BinaryWriter, opened on the stream we will be writing to.</param>
		public void Write(BinaryWriter bw) {
			// Records are written in the same order used by SetRecordAddresses, so the stored
			// addresses match the written offsets.
			foreach (AbsXLSRec rec in this) {
				rec.Write(bw);
			}
		}

		/// <summary>
		/// Indexer that returns a particular AbsXLSRec.
		/// </summary>
		public AbsXLSRec this[int index] {
			get {
				return (AbsXLSRec)records[index];
			}
		}
	}
}
