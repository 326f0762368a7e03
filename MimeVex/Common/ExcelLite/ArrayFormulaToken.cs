/*
 * Holds an array operand in a formula. Read takes a one-byte column count and a two-byte row
 * count, in machine byte order, from the RPN bytes at startIndex. ConvertToBytes returns the base
 * eight-byte image with its second byte set to zero.
 */
namespace MimeVex.Common.ExcelLite {
	using System;

	/// <summary>
	/// Represents the Array formula token.
	/// </summary>
	internal class ArrayFormulaToken : FormulaToken {

		private Byte columnsAmount;
		private UInt16 rowsAmount;

		public ArrayFormulaToken(FormulaTokenCode code) : base(code, 8, FormulaTokenType.Operand) {}

		/// <summary>
		/// Writes object body to a byte array.
		/// </summary>
		public override byte[] ConvertToBytes() {
			byte[] b = base.ConvertToBytes();
			b[1] = 0;
			return b;
		}

		public override void Read(byte[] rpnBytes, Int32 startIndex) {
			columnsAmount = rpnBytes[startIndex];
			rowsAmount = BitConverter.ToUInt16(rpnBytes, startIndex + 1);
		}

		public override string ToString() {
			return string.Empty;
		}

		public Byte ColumnsAmount {
			get {
				return columnsAmount;
			}
		}
		public UInt16 RowsAmount {
			get {
				return rowsAmount;
			}
		}
	}
}
