namespace MimeVex.Common.ExcelLite {

	using System;
	using System.IO;

	/// <summary>
	/// One BIFF record: a 2-byte code, a 2-byte body length and the body.
	/// </summary>
	internal class AbsXLSRec : BinaryWritable {

		private const Int32 HeaderSize = 4;
		private UInt16 code;
		private byte[] body;
		private Int32 address;

		private AbsXLSRec(UInt16 code, byte[] body) {
			this.code = code;
			this.body = body;
		}

		/// <summary>
		/// Reads the next record, or returns null when no whole record is left.
		/// </summary>
		/// <param name="br">The BinaryReader to read from.</param>
		/// <param name="previous">The record read before this one, or null.</param>
		/// <param name="operationInfo">Additional information about current IO operation.</param>
		public static AbsXLSRec Read(BinaryReader br, AbsXLSRec previous, IoOperationInfo operationInfo) {
			if (br.BaseStream.Length - br.BaseStream.Position < HeaderSize) return null;
			UInt16 code = br.ReadUInt16();
			UInt16 length = br.ReadUInt16();
			byte[] body = br.ReadBytes(length);
			if (body.Length < length) return null;
			return new AbsXLSRec(code, body);
		}

		public override void Write(BinaryWriter bw) {
			bw.Write(code);
			bw.Write((UInt16)body.Length);
			bw.Write(body);
		}

		public override Int32 Size {
			get {
				return HeaderSize + body.Length;
			}
		}

		/// <summary>
		/// Offset of the record in the document.
		/// </summary>
		public Int32 Address {
			get {
				return address;
			}
			set {
				address = value;
			}
		}
	}

	/// <summary>
	/// Handed through the reading of a document.
	/// </summary>
	internal class IoOperationInfo {
	}
}
