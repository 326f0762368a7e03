/*
 * Tests MailServer's check of a mailbox over an SMTP conversation, and the parsing of addresses by
 * Mailbox. The conversation runs against the mail server at Servers.Mail, against localhost,
 * against a ScriptedServer that plays fixed replies, and against a listener that never answers.
 * Each case checks the result and the SmtpTranscript left behind.
 */
using System.Net;
using System.Net.Sockets;
using MimeVex.Common.EmailChecker;
using Security.Tests.Mail;
using Xunit;

namespace Security.Tests.Common
{
    public class EmailCheckerTests
    {
        [Fact]
        public void TheServerAcceptsAKnownMailboxAndRefusesAnUnknownOne()
        {
            // FromEmailAddress is the sender given in MAIL FROM, as the transcript assertion
            // shows.
            var server = new MailServer(IPAddress.Parse(Servers.Mail)) { FromEmailAddress = "checker@example.org" };
            Assert.True(server.IsValidEmailAddress("smtp@example.test"));
            Assert.Contains("MAIL FROM:<checker@example.org>", server.SmtpTranscript);
            // The IPEndPoint constructor names the port itself, here 25.
            Assert.False(new MailServer(new IPEndPoint(IPAddress.Parse(Servers.Mail), 25)).IsValidEmailAddress("nobody@example.test"));
            var byName = new MailServer("localhost");
            Assert.False(byName.IsValidEmailAddress("nobody@example.test"));
            // The transcript keeps each command and reply line with CRLF, so the refusal shows as
            // RCPT TO followed directly by the 550 reply.
            Assert.Contains("RCPT TO:<nobody@example.test>\r\n550", byName.SmtpTranscript);
            // Even after a refusal the conversation is closed with QUIT, whose 221 reply ends the
            // transcript.
            Assert.EndsWith("221 2.0.0 Bye\r\n", byName.SmtpTranscript);
            // Each reply is read whole, though its lines come in separate segments.
            using (var split = new ScriptedServer("220-mail.test\n220 ready", "250-mail.test\n250 hello", "250-sender\n250 ok", "550-no such\n550 user", "221-mail.test\n221 bye"))
            {
                var checker = new MailServer(new IPEndPoint(IPAddress.Loopback, split.Port));
                Assert.False(checker.IsValidEmailAddress("nobody@example.test"));
                // The assertion requires both lines of each multi-line reply before the next
                // command, and a QUIT after the refusal.
                Assert.EndsWith("RCPT TO:<nobody@example.test>\r\n550-no such\r\n550 user\r\nQUIT\r\n221-mail.test\r\n221 bye\r\n", checker.SmtpTranscript);
            }
        }

        [Fact]
        public void AServerThatDoesNotAnswerRaisesAfterTheTimeout()
        {
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                // The listener accepts the connection but never sends a greeting, so the wait for
                // it must end in an EmailCheckerException once Timeout passes.
                var server = new MailServer((IPEndPoint)silent.LocalEndpoint) { Timeout = 300 };
                Assert.Throws<EmailCheckerException>(() => server.IsValidEmailAddress("smtp@example.test"));
                // No transcript is kept when the greeting never came.
                Assert.Null(server.SmtpTranscript);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void MailboxesSplitIntoTheirParts()
        {
            // A display name before an angle address is split off and trimmed.
            var named = new Mailbox("Joe Q. Public <joe.public@example.test>");
            Assert.Equal("Joe Q. Public", named.DisplayName);
            Assert.Equal("joe.public", named.LocalPart);
            Assert.Equal("example.test", named.DomainName);
            var plain = new Mailbox("joe@example.test");
            Assert.Null(plain.DisplayName);
            Assert.Equal("joe", plain.LocalPart);
            Assert.Equal("example.test", plain.DomainName);
            Assert.Equal("a+b-c/d=e", new Mailbox("a+b-c/d=e@example.test").LocalPart);
            Assert.Equal("first.last", new Mailbox("first.last@example.test").LocalPart);
            // StripComments drops parenthesized comments and the white space around them,
            // including a comment between the local part and @.
            Assert.Equal("joe@example.test", Mailbox.StripComments(" joe@example.test (Joe) "));
            Assert.Equal("joe@example.test", Mailbox.StripComments("joe (home) @example.test (work)"));
            Assert.Equal("joe@example.test", Mailbox.StripComments("(a) joe@example.test (b)"));
        }

        [Theory]
        [InlineData("@example.test", "The local part is missing.")]
        [InlineData("jo\"e@example.test", "The local part contains an invalid character.")]
        [InlineData("jo,e@example.test", "The local part contains an invalid character.")]
        [InlineData("joe@exa,mple.test", "The domain name contains an invalid character.")]
        [InlineData("joe@", "The domain name is missing.")]
        [InlineData("joe@exa(mple", "The domain name contains an invalid character.")]
        [InlineData("example.test", "A local part, @, and a domain were expected.")]
        [InlineData("Joe <joe@example.test", "An angle address was expected.")]
        public void BadAddressesRaise(string address, string message)
        {
            // Each bad address must raise an EmailCheckerException with exactly this message, so
            // the wording is part of what is tested.
            Assert.Equal(message, Assert.Throws<EmailCheckerException>(() => new Mailbox(address)).Message);
        }
    }
}
