using System.IO;
using System.Net.Sockets;
using MimeVex.Mail.Encryption.Security.Cryptography;
using MimeVex.Mail.SSL;
using MimeVex.Mail.Common;
using MimeVex.Mail.Message.Parse;


namespace MimeVex.Mail.Pop3
{
  /// <summary>
  /// 
  /// POP3 Message collection.
  /// 
  /// </summary>
  public class POP3Messages : Collection
  {
    public void Add(EmailMessage msg)
    {
      pArray.Add( msg );
    }

    public EmailMessage this[ int index ]
    {
      get { return (EmailMessage)pArray[ index ]; }
    }
  }


  /// <summary>
  /// 
  /// Quickly POP3 retreive all messages from the specified account.
  /// 
  /// <h4>Example Usage:</h4>
  /// <blockquote>
  ///   QuickPOP3 qp = new QuickPOP3("pop.mailserver.example", "username", "password");
  ///   POP3Messages messagecoll = qp.Retrieve();
  /// </blockquote>
  /// 
  /// </summary>
  public class QuickPop3
  {
    POP3Messages messages_;


    /// <summary>
    /// 
    /// Quickly POP3 retreive all messages from the specified account.
    /// 
    /// </summary>
    /// <param name="server">POP3 server address.</param>
    /// <param name="login">POP3 account name.</param>
    /// <param name="password">POP3 account password.</param>
    public QuickPop3(string server, string login, string password) : this(server, 110, login, password, AuthMode.Degrade, false)
    {
    }


    /// <summary>
    /// 
    /// Quickly POP3 retreive all messages from the specified account.
    /// 
    /// </summary>
    /// <param name="server">POP3 server address.</param>
    /// <param name="port">POP3 port number.</param>
    /// <param name="login">POP3 account name.</param>
    /// <param name="password">POP3 account password.</param>
    /// <param name="mode">POP3 authentication mode.</param>
    /// <param name="delete_messages">If true messages are deleted after downloading.</param>
    public QuickPop3(string server, int port, string login, string password, AuthMode mode, bool delete_messages)
    {
      // All network work happens in this constructor; Retrieve only returns what was collected
      // here.
      messages_ = new POP3Messages();

      POP3 p = new POP3();
      p.Connect(server, port);
      p.Login(login, password, mode);

      // The count is read once after login; if it is zero, the loop is skipped and the collection
      // stays empty.
      int count = p.GetMessageCount();
      for( int i = 0; i < count; i++ )
      {
        MemoryStream ms = new MemoryStream();
        // POP3 message numbers start at 1, so loop index i maps to message i+1.
        p.DownloadMessage( i+1, ms );     
        if( delete_messages == true )
        {
          // The message is already in the stream before it is marked for deletion.
          p.DeleteMessage( i+1 );
        }
        // Writing leaves the position at the end of the data; rewinding lets EmailMessage parse
        // from the start.
        ms.Position = 0;

        EmailMessage msg = new EmailMessage( ms );
        messages_.Add( msg );
      }

      // deletions are committed by the server on QUIT
      p.Disconnect();
    }

    /// <summary>
    /// 
    /// Retreives the downloaded messages.
    /// 
    /// </summary>
    /// <returns>POP3 message collection.</returns>
    public POP3Messages Retrieve()
    {
      return messages_;
    }
  }
}
