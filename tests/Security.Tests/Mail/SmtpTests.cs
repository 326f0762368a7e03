/*
 * Drives the SMTP client against the real mail server on the local address, reading results from
 * the test mailboxes and the server log, with ScriptedServer peers for greetings and challenges a
 * real server won't send. The constructor empties both recipient mailboxes, and Client builds a
 * sender with one server entry using the given auth mode and password. The tests cover quick
 * sending, authenticated sending, DSN parameters, server failover, greeting timeouts, multipart
 * layout, relaying, raw commands, pickup files, address validation and a keyed MD5 hash.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MimeVex.Mail.Encryption.Security.Cryptography;
using MimeVex.Mail.Message.Build;
using MimeVex.Mail.Smtp;
using Xunit;

namespace Security.Tests.Mail
{
    public class SmtpTests
    {
        private const string To = "smtp@example.test";
        private const string Other = "other@example.test";

        public SmtpTests()
        {
            Servers.Empty("smtp");
            Servers.Empty("other");
        }

        /// <summary>
        /// The recipient address doubles as the login account, and 30000 is the timeout in
        /// milliseconds, the unit the greeting-timeout test checks.
        /// </summary>
        private static SMTP Client(SMTPAuthMode mode = SMTPAuthMode.None, string password = Servers.Password)
        {
            var smtp = new SMTP();
            smtp.SMTPServers.Add(Servers.Mail, 25, 30000, mode, To, password);
            return smtp;
        }

        [Fact]
        public void QuickSendDelivers()
        {
            // The non-ASCII subject must go out as a UTF-8 base64 encoded word, and the body line
            // starting with '.' must arrive quoted-printable with the dot as =2E; delivered files
            // use '\n' line endings.
            SMTP.QuickSend(Servers.Mail, To, "sender@example.org", "Grüße", "Hello\r\n.hidden", BodyPartFormat.Plain);
            string mail = Servers.Delivered("smtp", 1)[0];
            Assert.Contains("Subject: =?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Grüße")) + "?=", mail);
            Assert.Contains("Content-Type: text/plain; charset=utf-8", mail);
            Assert.Contains("Hello\n=2Ehidden", mail);
        }

        [Theory]
        [InlineData(SMTPAuthMode.AuthLogin)]
        [InlineData(SMTPAuthMode.CramMD5)]
        public void LoggedInSendingDeliversAndAWrongPasswordFails(SMTPAuthMode mode)
        {
            Client(mode).Send(new EmailMessage(To, To, "auth", "body", BodyPartFormat.Plain));
            // The server records the logged-in account in the delivered message's headers, which
            // proves the login took place.
            Assert.Contains("(Authenticated sender: " + To + ")", Servers.Delivered("smtp", 1)[0]);
            Assert.ThrowsAny<Exception>(() => Client(mode, "wrong").Send(new EmailMessage(To, To, "auth", "body", BodyPartFormat.Plain)));
        }

        /// <summary>What follows the recipient in the first RCPT TO for it after the given MAIL FROM text.</summary>
        private static string RcptParameters(string log, string mailFrom, string recipient)
        {
            // Singleline lets '.*?' cross lines from the MAIL FROM entry to the nearest later RCPT
            // TO for that recipient; group 1 is the rest of that line, and an empty string comes
            // back both when nothing follows and when there is no match.
            return Regex.Match(log, Regex.Escape(mailFrom) + ".*?RCPT TO:<" + Regex.Escape(recipient) + ">([^\n]*)", RegexOptions.Singleline).Groups[1].Value;
        }

        [Fact]
        public void DsnParametersReachTheServerInThePipelinedAndThePlainPath()
        {
            // Fresh envelope ids tie each MAIL FROM line in the shared server log to exactly one
            // of the three sends.
            string one = Guid.NewGuid().ToString("N"), two = Guid.NewGuid().ToString("N"), three = Guid.NewGuid().ToString("N");
            // The final argument is false here and true in the next two sends, so both paths named
            // by the test are taken.
            Client().Send(new EmailMessage(To, "sender@example.org", "one", "body", BodyPartFormat.Plain), one, DSNNotifyFlags.Success | DSNNotifyFlags.Failure, DSNReturnFlags.Header, false);
            Client().Send(new EmailMessage(To + ", " + Other, "sender@example.org", "two", "body", BodyPartFormat.Plain), two, DSNNotifyFlags.Never, DSNReturnFlags.Message, true);
            Client().Send(new EmailMessage(To, "sender@example.org", "three", "body", BodyPartFormat.Plain), three, DSNNotifyFlags.Default, DSNReturnFlags.Default, true);
            Assert.Equal(3, Servers.Delivered("smtp", 3).Length);
            Assert.Contains("Subject: two", Servers.Delivered("other", 1)[0]);
            string log = File.ReadAllText("/tmp/security-tests/postfix.log");
            // Header maps to RET=HDRS and Message to RET=FULL; with Default flags there is neither
            // RET nor NOTIFY, leaving only ENVID and an empty RCPT remainder.
            Assert.Equal(" NOTIFY=SUCCESS,FAILURE", RcptParameters(log, "MAIL FROM:<sender@example.org> RET=HDRS ENVID=" + one, To));
            Assert.Equal(" NOTIFY=NEVER", RcptParameters(log, "MAIL FROM:<sender@example.org> RET=FULL ENVID=" + two, Other));
            Assert.Equal("", RcptParameters(log, "MAIL FROM:<sender@example.org> ENVID=" + three, To));
        }

        [Fact]
        public void OnlyTheFirstServerThatAnswersIsUsedAndResetAndDisposeEndCleanly()
        {
            // The server given to the constructor and the one added afterward both count, and a
            // single delivery shows that only the first is used.
            var smtp = new SMTP(Servers.Mail);
            smtp.SMTPServers.Add(Servers.Mail);
            smtp.Send(new EmailMessage(To, "sender@example.org", "once", "body", BodyPartFormat.Plain));
            Servers.Delivered("smtp", 1);
            smtp.Reset();
            Assert.Equal(0, smtp.SMTPServers.Count);
            // Connecting and disposing sends no mail; the pause gives any stray delivery time to
            // land before the mailbox is counted again.
            using (var connected = new SMTP(Servers.Mail)) connected.Connect();
            Thread.Sleep(1000);
            Assert.Single(Servers.Delivered("smtp", 1));
            // Stopped right after starting, so its port refuses connections, the first server
            // entry fails and the client must move on to the second.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            closed.Stop();
            var failover = new SMTP();
            failover.SMTPServers.Add(Servers.Mail, ((IPEndPoint)closed.LocalEndpoint).Port);
            failover.SMTPServers.Add(Servers.Mail);
            failover.Send(new EmailMessage(To, "sender@example.org", "second", "body", BodyPartFormat.Plain));
            Assert.Contains("Subject: second", Servers.Delivered("smtp", 2)[1]);
        }

        [Fact]
        public void AServerThatNeverGreetsFailsAfterItsTimeoutInMilliseconds()
        {
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var smtp = new SMTP();
                // The listener's socket completes connections but never greets, so a 2000 ms
                // timeout must end Connect after about two seconds; the range allows slack up to
                // ten.
                smtp.SMTPServers.Add(Servers.Mail, ((IPEndPoint)silent.LocalEndpoint).Port, 2000);
                var clock = System.Diagnostics.Stopwatch.StartNew();
                Assert.ThrowsAny<Exception>(() => smtp.Connect());
                Assert.InRange(clock.ElapsedMilliseconds, 1500, 10000);
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void PartsItemsAttachmentsAndHeadersArriveInOrder()
        {
            string file = Path.GetTempFileName();
            // All 256 byte values plus a CRLF, dot, CRLF sequence, which must survive the transfer
            // byte for byte.
            byte[] bytes = Enumerable.Range(0, 256).Select(i => (byte)i).Concat(Encoding.ASCII.GetBytes("\r\n.\r\n")).ToArray();
            File.WriteAllBytes(file, bytes);
            var message = new EmailMessage(To, "sender@example.org", "rich", "plain ü", BodyPartFormat.Plain);
            message.BodyParts.Add("<b>html</b>", BodyPartFormat.HTML, BodyPartEncoding.Base64);
            message.BodyPartItems.Add(file, "logo@example");
            message.Attachments.Add(file, "data.bin");
            message.CustomHeaders.Add("X-Note", "plain");
            Client().Send(message);
            string mail = Servers.Delivered("smtp", 1)[0];
            Assert.Contains("Content-Type: multipart/mixed;", mail);
            Assert.Contains("X-Note: plain", mail);
            int plain = mail.IndexOf("plain =C3=BC"), html = mail.IndexOf(Convert.ToBase64String(Encoding.UTF8.GetBytes("<b>html</b>")));
            int item = mail.IndexOf("Content-ID: <logo@example>"), attachment = mail.IndexOf("Content-Disposition: attachment; filename=\"data.bin\"");
            // The plain part, the HTML part, the inline item and the attachment must appear in
            // exactly that order.
            Assert.True(0 < plain && plain < html && html < item && item < attachment);
            // Takes the attachment's body after its header block, up to the first '-', which
            // starts the next boundary line; base64 never contains '-', and FromBase64String skips
            // the line breaks inside.
            string encoded = mail.Substring(attachment).Split(new[] { "\n\n" }, StringSplitOptions.None)[1].Split('-')[0];
            Assert.Equal(bytes, Convert.FromBase64String(encoded));
        }

        [Fact]
        public void RelayedFilesArriveForEveryRecipient()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "From: sender@example.org\r\nSubject: relayed\r\n\r\nline\r\n.dot\r\n");
            // Recipients come as one comma-separated string, and '.dot' arriving intact shows the
            // leading dot survived the transfer.
            new SMTP(Servers.Mail).RelayMessage(file, "sender@example.org", To + "," + Other);
            Assert.Contains("\n.dot\n", Servers.Delivered("smtp", 1)[0]);
            Assert.Contains("Subject: relayed", Servers.Delivered("other", 1)[0]);
        }

        [Fact]
        public void CommandsGoToAConnectedServer()
        {
            var smtp = new SMTP(Servers.Mail);
            smtp.Connect();
            // The raw reply text is returned, so a NOOP gives a line starting with 250.
            Assert.StartsWith("250", smtp.SendSMTPCommand("NOOP"));
            smtp.Disconnect();
        }

        [Fact]
        public void SubmittingToExpressWritesAPickupFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "pickup"));
            // The folder passed in must already hold a pickup subfolder, in which exactly one .eml
            // file is expected.
            new SMTP().SubmitToExpress(new EmailMessage(To, "sender@example.org", "express", "body", BodyPartFormat.Plain), folder);
            string eml = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "pickup"), "*.eml").Single());
            Assert.Contains("To: " + To + "\r\nSubject: express\r\n", eml);
            Assert.EndsWith("\r\n\r\nbody\r\n", eml);
        }

        [Fact]
        public void AddressesAreValidatedByPattern()
        {
            var smtp = new SMTP();
            Assert.True(smtp.ValidateEmailAddress("first.last-x@mail.example.test"));
            Assert.False(smtp.ValidateEmailAddress("first last@example.test"));
            // With a custom pattern the options decide case: None keeps it, so uppercase fails,
            // while IgnoreCase lets the same address match.
            Assert.False(smtp.ValidateEmailAddress("ABC@x", "^[a-z]+@x$", AddressValidationOptions.None));
            Assert.True(smtp.ValidateEmailAddress("ABC@x", "^[a-z]+@x$", AddressValidationOptions.IgnoreCase));
        }

        [Fact]
        public void NoServerMeansNoMailServerSpecified()
        {
            var e = Assert.Throws<SMTPConnectionException>(() => new SMTP().Send(new EmailMessage(To, To, "s", "b", BodyPartFormat.Plain)));
            Assert.Equal(ConnectionErrors.NoMailServerSpecified, e.ErrorCode);
        }

        [Fact]
        public void ABadGreetingARefusedRecipientAndABadChallengeFail()
        {
            // The scripted peer sends only this greeting, so the client fails before any command
            // is accepted.
            using (var server = new ScriptedServer("554 go away"))
            {
                var smtp = new SMTP();
                smtp.SMTPServers.Add(Servers.Mail, server.Port);
                Assert.StartsWith("Bad welcome response", Assert.ThrowsAny<Exception>(() => smtp.Connect()).Message);
            }
            // The real server refuses the unknown recipient, and its reply text reaches the
            // exception message.
            Assert.Contains("User unknown", Assert.ThrowsAny<Exception>(() => Client().Send(new EmailMessage("nobody@example.test", To, "s", "b", BodyPartFormat.Plain))).Message);
            // The greeting and the 250 carry the client to the AUTH step, where the 334 challenge
            // decodes to text the client cannot use as a CRAM-MD5 challenge.
            using (var server = new ScriptedServer("220 hi", "250 ok", "334 " + Convert.ToBase64String(Encoding.ASCII.GetBytes("no stamp"))))
            {
                var smtp = new SMTP();
                smtp.SMTPServers.Add(Servers.Mail, server.Port, 30000, SMTPAuthMode.CramMD5, To, Servers.Password);
                Assert.Equal("Error decoding CRAM-MD5 response", Assert.ThrowsAny<Exception>(() => smtp.Connect()).Message);
            }
        }

        [Fact]
        public void HmacFollowsRfc2104()
        {
            var hmac = new HMAC(new System.Security.Cryptography.MD5CryptoServiceProvider(), Encoding.ASCII.GetBytes("Jefe"));
            Assert.Equal("750c783e6ab0b503eaa86e310a5db738", BitConverter.ToString(hmac.ComputeHash(Encoding.ASCII.GetBytes("what do ya want for nothing?"))).Replace("-", "").ToLower());
            // An 80-byte key is longer than MD5's 64-byte block, so HMAC must hash the key first,
            // as the message text states.
            var longKey = new HMAC(new System.Security.Cryptography.MD5CryptoServiceProvider(), Enumerable.Repeat((byte)0xaa, 80).ToArray());
            Assert.Equal("6b1ab7fe4bd7bf8f0b62e6ce61b9d0cd", BitConverter.ToString(longKey.ComputeHash(Encoding.ASCII.GetBytes("Test Using Larger Than Block-Size Key - Hash Key First"))).Replace("-", "").ToLower());
        }
    }
}
