/*
 * Tests that the encryption class round-trips text, non-ASCII included, with its default key and
 * with a set PasswordString, and that text encrypted under one key is not recovered under another.
 */
using MimeVex.Common;
using Xunit;

namespace Security.Tests.Common
{
    public class EncryptionTests
    {
        [Fact]
        public void RoundTripsWithTheDefaultAndASetKey()
        {
            var plain = new encryption();
            string secret = plain.encyrpt("秘密 text");
            Assert.NotEqual("秘密 text", secret);
            Assert.Equal("秘密 text", new encryption().decyrpt(secret));

            var keyed = new encryption { PasswordString = "other" };
            string keyedSecret = keyed.encyrpt("秘密 text");
            Assert.NotEqual(secret, keyedSecret);
            Assert.Equal("秘密 text", keyed.decyrpt(keyedSecret));
        }

        [Fact]
        public void AnotherKeyDoesNotDecrypt()
        {
            string secret = new encryption { PasswordString = "one" }.encyrpt("message");
            var other = new encryption { PasswordString = "two" };
            string result = null;
            // A wrong key may throw CryptographicException or yield other text; either way, result
            // must not equal the plaintext.
            try { result = other.decyrpt(secret); } catch (System.Security.Cryptography.CryptographicException) { }
            Assert.NotEqual("message", result);
        }
    }
}
