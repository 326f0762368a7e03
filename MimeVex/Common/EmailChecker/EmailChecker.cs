using System;

namespace MimeVex.Common.EmailChecker {
	/// <summary>
	/// Registration notice and trace output of the e-mail checker. No copy is registered, so the
	/// notice always applies: it is written to standard error once per process and never blocks a
	/// call.
	/// </summary>
	public class EmailChecker {
		private static bool shown;

		internal static void ShowNagDialog() {
			if (!shown) {
				shown=true;
				Console.Error.WriteLine("MimeVex e-mail checker: this is an unregistered copy.");
			}
		}

		internal static void Trace(string message) {
			System.Diagnostics.Trace.WriteLine(message, "EmailChecker");
		}
	}

	public class EmailCheckerException : Exception {
		public EmailCheckerException(string message) : base(message) {
		}

		public EmailCheckerException(string message, Exception inner) : base(message, inner) {
		}
	}
}
