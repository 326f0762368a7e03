namespace MimeVex.Common.ExcelLite {
	
	using System;
	using System.IO;

	/// <summary>
	/// Abstraction of binary writing objects.
	/// </summary>
	internal abstract class BinaryWritable {
		/// <summary>
		/// Writes binary representation of the object into the specified stream.
		/// </summary>
		public abstract void Write(BinaryWriter bw);
		/// <summary>
		/// Returns the binary image size of the object.
		/// </summary>
		public abstract Int32 Size {get;}
	}
}
