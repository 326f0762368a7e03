/*
 * Drives the POP3 client against the real server on the local address, using a mailbox refilled
 * with two messages before each test. Connect logs in with a chosen mode. The tests cover one-call
 * retrieval through QuickPop3, each login mode with a wrong password, listing, downloading,
 * deleting and resetting with their log file and events, reconnecting after Cancel, and failures
 * on a closed port or a refused command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MimeVex.Mail.Pop3;
using Xunit;

namespace Security.Tests.Mail
{
    public class Pop3Tests
    {
        private const string User = "pop@example.test";
        /// <summary>
        /// The folder Put writes into and Servers.Empty clears; the server lists its files as the
        /// messages.
        /// </summary>
        private const string Mailbox = "/tmp/security-tests/mail/example.test/pop/new/";

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with these two messages
        /// alone.
        /// </summary>
        public Pop3Tests()
        {
            Servers.Empty("pop");
            // The folded Subject line and the body line starting with '.' check unfolding and dot
            // handling; the texts use bare '\n', while the client returns '\r\n'.
            Put("1", "From: First <first@example.org>\nSubject: first\n folded\n\nline one\n.dotted\n");
            Put("2", "From: second@example.org\nSubject: second\n\nbody two\n");
        }

        private static void Put(string name, string text)
        {
            File.WriteAllText(Mailbox + name + ".test", text);
        }

        private static POP3 Connect(AuthMode mode = AuthMode.Degrade)
        {
            var pop = new POP3();
            pop.Connect(Servers.Mail, Servers.Pop3Port);
            pop.Login(User, Servers.Password, mode);
            return pop;
        }

        [Fact]
        public void QuickPop3RetrievesEveryMessageAndDeletesOnlyWhenAsked()
        {
            // With a final argument of false the messages stay on the server; the retrieval with
            // true still finds both and then deletes them, which the third call's count of zero
            // shows.
            var kept = new QuickPop3(Servers.Mail, Servers.Pop3Port, User, Servers.Password, AuthMode.Degrade, false).Retrieve();
            Assert.Equal(2, kept.Count);
            Assert.Equal("first folded", kept[0].Subject);
            Assert.Equal("First <first@example.org>", kept[0].From);
            // The folded subject is joined with a single space and line endings come back as
            // '\r\n'.
            Assert.Equal("line one\r\n.dotted\r\n", kept[0].Body);
            Assert.Equal("second", kept[1].Subject);
            Assert.Equal(2, new QuickPop3(Servers.Mail, Servers.Pop3Port, User, Servers.Password, AuthMode.Degrade, true).Retrieve().Count);
            Assert.Equal(0, new QuickPop3(Servers.Mail, Servers.Pop3Port, User, Servers.Password, AuthMode.Degrade, false).Retrieve().Count);
        }

        /// <summary>
        /// A wrong password surfaces differently by mode: APOP and CRAM-MD5 as
        /// POP3ProtocolException, Degrade and AuthLogin as POP3AuthenticationException.
        /// </summary>
        [Theory]
        [InlineData(AuthMode.Degrade, typeof(POP3AuthenticationException))]
        [InlineData(AuthMode.APOP, typeof(POP3ProtocolException))]
        [InlineData(AuthMode.AuthLogin, typeof(POP3AuthenticationException))]
        [InlineData(AuthMode.CramMD5, typeof(POP3ProtocolException))]
        public void EachLoginModeLogsInAndAWrongPasswordIsRefused(AuthMode mode, Type refusal)
        {
            var pop = Connect(mode);
            Assert.Equal(2, pop.GetMessageCount());
            pop.Disconnect();
            var wrong = new POP3();
            wrong.Connect(Servers.Mail, Servers.Pop3Port);
            Assert.IsType(refusal, Record.Exception(() => wrong.Login(User, "wrong", mode)));
        }

        [Fact]
        public void CommandsListDownloadDeleteAndReset()
        {
            string logFile = Path.GetTempFileName();
            var pop = new POP3 { LogFile = logFile, TimeOut = 20 };
            Assert.Equal(20, pop.TimeOut);
            var lines = new List<string>();
            pop.ProtocolLog += lines.Add;
            pop.Connect(Servers.Mail, Servers.Pop3Port);
            pop.Login(User, Servers.Password);

            int total = 0;
            Assert.Equal(2, pop.GetMessageCount(ref total));
            var sizes = pop.GetMessageSizeCollection();
            // The total filled through the ref argument equals the sum of the per-message sizes.
            Assert.Equal(total, sizes[0].Size + sizes[1].Size);
            Assert.Equal(sizes[0].Size, pop.GetMessageSize(1));
            var ids = pop.GetMessageIDCollection();
            Assert.Equal(new[] { 1, 2 }, new[] { ids[0].OrdinalPosition, ids[1].OrdinalPosition });
            Assert.Equal(ids[1].UniqueID, pop.GetMessageID(2));

            var status = new List<int[]>();
            pop.DownloadStatus += (all, current) => status.Add(new[] { all, current });
            var message = new MemoryStream();
            pop.DownloadMessage(1, message);
            string text = Encoding.ASCII.GetString(message.ToArray());
            // The '.dotted' line comes back unchanged, so the dot stuffing the protocol adds on
            // the wire has been removed.
            Assert.EndsWith("\r\n\r\nline one\r\n.dotted\r\n", text);
            // DownloadStatus must fire more than once, and its last call must report the current
            // count equal to the total.
            Assert.True(status.Count > 1);
            Assert.Equal(status.Last()[0], status.Last()[1]);
            var header = new MemoryStream();
            pop.DownloadHeader(2, header, 0);
            // The header download ends at the blank line after the headers, with no body text.
            Assert.EndsWith("Subject: second\r\n\r\n", Encoding.ASCII.GetString(header.ToArray()));

            pop.DeleteMessage(1);
            // Reset undoes the deletion, so the fresh connection below still counts two messages.
            pop.Reset();
            pop.Noop();
            pop.Disconnect();
            Assert.Equal(2, Connect().GetMessageCount());
            // The login reply reaches the event once and the log file once, and the password is
            // never written to the file.
            Assert.Single(lines, l => l.StartsWith("+OK Logged in."));
            string log = File.ReadAllText(logFile);
            Assert.Contains("RSET", log);
            Assert.Single(Regex.Matches(log, @"\+OK Logged in\.").Cast<Match>());
            Assert.DoesNotContain(Servers.Password, log);
        }

        [Fact]
        public void AfterCancelAReconnectThroughAGivenTransportRaisesTheServersRefusalAndLogsEachReplyOnce()
        {
            var pop = Connect();
            // After Cancel and Disconnect the same object connects again through an explicit
            // NotSSL transport; the server's -ERR for message 99 must carry through the exception,
            // and each reply reaches ProtocolLog only once.
            pop.Cancel();
            pop.Disconnect();
            var lines = new List<string>();
            pop.ProtocolLog += lines.Add;
            pop.Connect(Servers.Mail, Servers.Pop3Port, new NotSSL());
            pop.Login(User, Servers.Password);
            Assert.StartsWith("-ERR", Assert.Throws<POP3ProtocolException>(() => pop.DownloadMessage(99, new MemoryStream())).Message);
            Assert.Single(lines, l => l.StartsWith("+OK Logged in."));
            Assert.Single(lines, l => l.StartsWith("-ERR"));
        }

        [Fact]
        public void AClosedPortAndARefusedCommandRaiseAndTheTimeoutOutlivesAConnect()
        {
            // Starting on port 0 and stopping at once leaves a port nothing listens on.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int closed = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Assert.Throws<POP3ConnectionException>(() => new POP3().Connect(Servers.Mail, closed));
            var timed = new POP3 { TimeOut = 7 };
            // Connect without a port fails here, and the configured TimeOut must survive the
            // failed attempt.
            Assert.Throws<POP3ConnectionException>(() => timed.Connect(Servers.Mail));
            Assert.Equal(7, timed.TimeOut);
            Assert.StartsWith("-ERR", Assert.Throws<POP3ProtocolException>(() => Connect().GetMessageSize(99)).Message);
        }
    }
}
