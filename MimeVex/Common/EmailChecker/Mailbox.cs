/*
 * Splits the address given to the constructor into display name, local part and domain, and throws
 * EmailCheckerException when a part is missing or holds a character outside the allowed set. Any
 * '<' selects the "name <address>" form; otherwise the whole text is a bare address. A bracketed
 * domain is kept whole as a literal. StripComments is a separate static helper that removes
 * parenthesized comments and outer whitespace.
 */
using System;
using System.Text.RegularExpressions;

namespace MimeVex.Common.EmailChecker {
	public class Mailbox {

		private string displayName;
		private string domainName;
		private string fullAddress;
		private string localPart;

		public Mailbox(string fullAddress) {
			EmailChecker.ShowNagDialog();
			this.fullAddress=fullAddress;
			Parse();
		}

		private bool IsAText(string text) {
			Regex re=new Regex(@"[^0-9a-zA-Z!#$%&'*+\-/=?^_`{|}~]");
			return !re.Match(text).Success;
		}

		/// <summary>
		/// Same character set as IsAText plus '.'. Only the characters are checked, and empty text
		/// passes, so callers reject empty input first.
		/// </summary>
		private bool IsDotAtomText(string text) {
			Regex re=new Regex(@"[^0-9a-zA-Z!#$%&'*+\-/=?^_`{|}~.]");
			return !re.Match(text).Success;
		}

		private void Parse() {
			Regex re=new Regex("<");
			if (re.IsMatch(fullAddress)) {
				ParseNameAddress(fullAddress);
			}
			else {
				ParseAddressSpec(fullAddress);
			}
		}

		private void ParseAddressSpec(string text) {
			Match m;

			m=new Regex(@".*(?=@)").Match(text);
			if (!m.Success) {
				throw new EmailCheckerException("A local part, @, and a domain were expected.");
			}
			
			ParseLocalPart(m.Value);
			ParseDomain(text.Substring(m.Value.Length+1));
		}

		private void ParseAngleAddress(string text) {
			Match m;
	
			m=new Regex(@"(?<=<).*(?=>)").Match(text);
			if (!m.Success) {
				throw new EmailCheckerException("An angle address was expected.");
			}
			
			ParseAddressSpec(m.Value);
		}

		private void ParseDisplayName(string text) {
			if (text!=null) {
				text=text.Trim();
			}
			displayName=text;
		}

		private void ParseDomain(string text) {
			Regex re=new Regex(@"\[.*\]");
			if (re.IsMatch(text)) {
				ParseDomainLiteral(text);
			}
			else {
				ParseDomainName(text);
			}
		}

		private void ParseDomainLiteral(string text) {
			Match m;

			// The whole domain is one bracket pair, e.g. "[127.0.0.1]".
			m=new Regex(@"^\[.*\]$").Match(text.Trim());
			if (!m.Success) {
				throw new EmailCheckerException("A domain literal was expected.");
			}

			text=m.Value;
			if (text==null || text.Length==0) {
				throw new EmailCheckerException("The domain literal is missing.");
			}

			domainName=text;
		}

		private void ParseDomainName(string text) {
			if (text!=null) {
				text=text.Trim();
			}
			
			if (text==null || text.Length==0) {
				throw new EmailCheckerException("The domain name is missing.");
			}            

			if (!IsDotAtomText(text)) {
				throw new EmailCheckerException("The domain name contains an invalid character.");
			}
			
			domainName=text;
		}

		private void ParseLocalPart(string text) {
			if (text != null) {
				text=text.Trim();
			}
			
			if (text==null || text.Length==0) {
				throw new EmailCheckerException("The local part is missing.");
			}            

			if (!IsDotAtomText(text)) {
				throw new EmailCheckerException("The local part contains an invalid character.");
			}
			
			localPart=text;
		}

		private void ParseNameAddress(string text) {
			Match m;

			m=new Regex(@".*(?=<)").Match(text);
			if (!m.Success) {
				throw new EmailCheckerException("An optional display name and an angle address were expected.");
			}
			
			ParseDisplayName(m.Value);
			ParseAngleAddress(text.Substring(m.Value.Length));
		}

		public static String StripComments(String text) {
			Regex re;
			String result=text;

			// Lazily removes each "(...)" together with the whitespace around it, which joins its
			// neighbours: "a (x) b" becomes "ab".
			re=new Regex(@"[ \t\r\n]*\(.*?\)[ \t\r\n]*");
			result=re.Replace(result, String.Empty);

			re=new Regex(@"^[ \t\r\n]*");
			result=re.Replace(result, String.Empty);

			re=new Regex(@"[ \t\r\n]*$");
			result=re.Replace(result, String.Empty);

			return result;
		}

		public string DisplayName {
			get {
				return displayName;
			}
		}

		public string DomainName {
			get {
				return domainName;
			}
		}

		public string FullAddress {
			get {
				return fullAddress;
			}
		}

		public string LocalPart {
			get {
				return localPart;
			}
		}
	}
}
