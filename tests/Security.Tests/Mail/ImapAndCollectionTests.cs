/*
 * Checks that each mail collection becomes a DataSet with one table whose columns are its items'
 * properties, and drives the IMAP socket against the real server on the local address. The socket
 * test logs each sent and received line through a delegate, then checks that every line of a
 * multi-line reply arrives.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MimeVex.Mail.Imap;
using MimeVex.Mail.Pop3;
using MimeVex.Mail.Smtp;
using Xunit;

namespace Security.Tests.Mail
{
    public class ImapAndCollectionTests
    {
        [Fact]
        public void CollectionsBecomeATableOfTheirItemsProperties()
        {
            var servers = new SMTPServerCollection();
            servers.Add("mail.example.test", 587, 10, SMTPAuthMode.CramMD5, "me", "pw");
            servers.Add("other.example.test");
            // Single fails unless GetAsDataSet yields exactly one table.
            DataTable table = servers.GetAsDataSet().Tables.Cast<DataTable>().Single();
            // The names are sorted before comparing, so column order in the table doesn't matter.
            Assert.Equal(new[] { "Account", "AuthMode", "Name", "Password", "Port", "Timeout" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).OrderBy(n => n));
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(587, table.Rows[0]["Port"]);
            Assert.Equal(SMTPAuthMode.CramMD5, (SMTPAuthMode)table.Rows[0]["AuthMode"]);
            // The server added by name alone has no account, which the table holds as DBNull
            // rather than null.
            Assert.Equal(System.DBNull.Value, table.Rows[1]["Account"]);

            // An empty collection still gives a table with all its columns, just no rows.
            DataTable empty = new MailboxCollection().GetAsDataSet().Tables[0];
            Assert.Equal(0, empty.Rows.Count);
            Assert.Equal(new[] { "Delimeter", "Flags", "Name" }, empty.Columns.Cast<DataColumn>().Select(c => c.ColumnName).OrderBy(n => n));

            var pairs = new ValuePairCollection();
            pairs.Add(new ValuePair { Name = "UIDNEXT", Value = "5" });
            DataRow pair = pairs.GetAsDataSet().Tables[0].Rows[0];
            Assert.Equal(new object[] { "UIDNEXT", "5" }, new[] { pair["Name"], pair["Value"] });
            var ids = new MessageIDCollection();
            ids.Add(new MessageID { UniqueID = "u1", OrdinalPosition = 3 });
            DataRow id = ids.GetAsDataSet().Tables[0].Rows[0];
            Assert.Equal(new object[] { "u1", 3 }, new[] { id["UniqueID"], id["OrdinalPosition"] });
        }

        [Fact]
        public void TheSocketTalksToARealImapServer()
        {
            var traffic = new List<string>();
            using (var socket = new IMAPSocket())
            {
                string reply = null;
                // Before connect there is nothing to read, and the logger is set only afterward,
                // so this failed attempt stays out of the traffic list.
                Assert.Throws<IMAP4InnerException>(() => socket.recv(ref reply, 100));
                socket.SetWriteToLog(new MimeVex.Mail.Imap.WriteToLog(s => { traffic.Add(s); return 0; }));
                Assert.Equal(0, socket.connect(Servers.Mail, Servers.ImapPort));
                socket.recv(ref reply, 100);
                Assert.StartsWith("* OK", reply);
                socket.send("a1 NOOP\r\n", true);
                socket.recv(ref reply, 100);
                Assert.StartsWith("a1 OK", reply);

                // Every line of a reply arrives, though the server sends them together.
                socket.SetTimeoutValue(5000);
                Func<string, List<string>> command = line =>
                {
                    var lines = new List<string>();
                    socket.send(line + "\r\n", false);
                    // Collects the untagged '* ...' lines until one starts with the command's tag
                    // and a space, such as 'a3 OK', which ends the reply.
                    do { socket.recv(ref reply, 100); lines.Add(reply); } while (!reply.StartsWith(line.Split(' ')[0] + " "));
                    return lines;
                };
                Assert.StartsWith("a2 OK", command("a2 LOGIN imap@example.test " + Servers.Password).Last());
                var selected = command("a3 SELECT INBOX");
                Assert.Contains(selected, l => l.StartsWith("* FLAGS"));
                Assert.Contains(selected, l => l.EndsWith(" EXISTS\r\n"));
                Assert.StartsWith("a3 OK", selected.Last());
                var listed = command("a4 LIST \"\" \"*\"");
                Assert.Contains(listed, l => l.StartsWith("* LIST"));
                Assert.StartsWith("a4 OK", listed.Last());
            }
            // One logged entry precedes the NOOP, so the NOOP is at index 1 and its reply at index
            // 2.
            Assert.Equal("a1 NOOP\r\n", traffic[1]);
            Assert.StartsWith("a1 OK", traffic[2]);
        }
    }
}
