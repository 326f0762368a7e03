namespace MimeVex.Common.ExcelLite {
	using System;

	/// <summary>
	/// Abstraction of objects that represent a formula's token.
	/// </summary>
	internal abstract class FormulaToken {

		#region Fields
		private Int32 size;
		private FormulaTokenCode token;
		private FormulaTokenTypeEx type;
		#endregion

		#region Constructor
		/// <summary>
		/// Tokens built with this overload get the Empty type.
		/// </summary>
		public FormulaToken(FormulaTokenCode code, Int32 size)
			: this(code, size, FormulaTokenType.Empty) {
		}
		public FormulaToken(FormulaTokenCode code, Int32 size, FormulaTokenType type) {
			token = code;
			this.size = size;
			this.type = new FormulaTokenTypeEx(type);
		}
		#endregion

		/// <summary>
		/// Converts the object to a new byte array whose first byte is the token code.
		/// </summary>
		public virtual byte[] ConvertToBytes() {
			// The array length follows Size, so subclasses that override Size change the image
			// length. All bytes after the code start as zero.
			Byte[] b = new Byte[Size];
			// Token codes are assumed to fit in one byte; any higher bits are dropped by the cast.
			b[0] = (byte)Token;
			return b;
		}

		/// <summary>
		/// Peforms delayed initialization. Is used in cell references
		/// and other objects that require preliminary knowledge of
		/// how the document is created (as cells references).
		/// </summary>
		/// <param name="data">Any custom data.</param>
		public virtual void DelayInitialize(object[] data) {
		}

		/// <summary>
		/// The base token has no body to parse, so subclasses that carry operands override this.
		/// </summary>
		public virtual void Read(byte[] rpnBytes, Int32 startIndex) {
		}

		public override string ToString() {
			return String.Empty;
		}

		#region Properties
		/// <summary>
		/// Returns the token code byte value.
		/// </summary>
		public byte Code {
			get {
				// Uses the same byte truncation as ConvertToBytes.
				return (byte)Token;
			}
		}
		/// <summary>
		/// Returns the byte image size of the object.
		/// </summary>
		public virtual Int32 Size {
			get {
				return size;
			}
		}
		/// <summary>
		/// Returns the token code.
		/// </summary>
		protected FormulaTokenCode Token {
			get {
				return token;
			}
		}
		/// <summary>
		/// Token type (Array, Operator, etc.).
		/// </summary>
		public FormulaTokenTypeEx Type {
			get {
				return type;
			}
		}
		#endregion
	}
}
