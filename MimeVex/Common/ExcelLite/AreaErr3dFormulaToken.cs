namespace MimeVex.Common.ExcelLite
{
	/// <summary>
	/// Represents the 3D Area formula error token.
	/// </summary>
	internal class AreaErr3dFormulaToken : Area3dFormulaToken {
		public AreaErr3dFormulaToken(FormulaTokenCode code)
			: base(code) {
		}

		/// <summary>
		/// A 3D area reference that failed to resolve is shown as "#REF" instead of a range.
		/// </summary>
		public override string ToString() {
			return "#REF";
		}
	}
}
