namespace MimeVex.Common.ExcelLite
{
	/// <summary>
	/// Byte codes of the formula tokens (reference class).
	/// </summary>
	internal enum FormulaTokenCode : byte {
		Array = 0x20,
		Area3d = 0x3B,
		AreaErr3d = 0x3D
	}

	internal enum FormulaTokenType {
		Empty,
		Operand
	}

	/// <summary>
	/// The type of a formula token.
	/// </summary>
	internal class FormulaTokenTypeEx {
		private FormulaTokenType type;

		public FormulaTokenTypeEx(FormulaTokenType type) {
			this.type = type;
		}

		public FormulaTokenType Type {
			get {
				return type;
			}
		}
	}
}
