namespace MimeVex.Common.ExcelLite
{
	/// <summary>
	/// Represents the BIFF8 3D area formula token: the code, a 2-byte sheet reference and 8 bytes of
	/// rows and columns.
	/// </summary>
	internal class Area3dFormulaToken : FormulaToken {
		public Area3dFormulaToken(FormulaTokenCode code)
			: base(code, 11, FormulaTokenType.Operand) {
		}
	}
}
