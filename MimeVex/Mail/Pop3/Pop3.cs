using System;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using MimeVex.Mail.Encryption.Security.Cryptography;
using MimeVex.Mail.SSL;
using MimeVex.Mail.Common;
using MimeVex.Mail.Message.Parse;

namespace MimeVex.Mail.Pop3  
{
  /// <summary>
  /// 
  /// POP3 class defines a Post Office Protocol 3 client implimentation.
  /// 
  /// </summary>
  public class POP3
  {

    #region private/protected

    private IPOP3Transport proto_;

    private string response_;
    private string log_name_;
    private string timestamp_;
    private bool cancelled_;

    // events
    private POP3DownloadStatus downloadStatus_;
    private POP3ProtocolLog protocolLog_;


    #endregion

    /// <summary>
    /// 
    /// POP3 Class constructor.
    /// 
    /// </summary>
		public POP3()
		{
			response_ = "";
			log_name_ = "";
      cancelled_ = false;

      proto_ = new MimeVex.Mail.Pop3.NotSSL();
      proto_.SetWriteToLog( new WriteToLog(this.Log) );
		}


    #region properties

    /// <summary>
    /// 
    /// Get/set LogFile used by POP3 client.
    /// 
    /// </summary>
    public string LogFile
    {
      get { return log_name_; }
      set { log_name_ = value; }
    }


    /// <summary>
    /// 
    /// Gets/Sets the connection timeout for the connect method.
    /// 
    /// </summary>
    public int TimeOut 
    { 
      get  
      {
        int i = proto_.GetTimeoutValue();
        if( i <= 0 )
          return 0;
        return i / 1000; 
      }
      set { proto_.SetTimeoutValue(value * 1000); }
    }

    #endregion

    #region protocol commands


    /// <summary>
    /// 
    /// Cancels pending operations.
    /// 
    /// </summary>
    public void Cancel()
    {
      try 
      {
        proto_.Shutdown( SocketShutdown.Both );
      }
      catch( Exception ) 
      {
      }  

      cancelled_ = true;
    }
    

    /// <summary>
    /// 
    /// Connects to the specified server.
    /// 
    /// </summary>
    /// <param name="server">Server name or address</param>
    public void Connect(string server)
    {
      int timeout = proto_.GetTimeoutValue();
      proto_.Close();
      proto_ = new MimeVex.Mail.Pop3.NotSSL();
      proto_.SetWriteToLog( new WriteToLog(this.Log) );
      proto_.SetTimeoutValue( timeout ); // maintain user timeout
      this.Connect(server, 110);
    }

    
    /// <summary>
    /// 
    /// Connects to the specified server.
    /// 
    /// </summary>
    /// <param name="server">Server name or ip address.</param>
    /// <param name="port">Port POP3 service is running on.</param>
    public void Connect(string server, int port)
    {
      try 
      {
        proto_.connect(server, port);
        proto_.recv(ref response_, 4096);
      }
      catch (POP3InnerException e)
      {
        throw new POP3ConnectionException(e.Message, e.InnerException);
      }

      this.Log( response_ );
      if( response_.StartsWith("+") != true )
      {
        throw new POP3ProtocolException( response_ );
      }

      // store the timestamp
      int si = response_.IndexOf("<");
      if( si != -1 )
      {
        int ei = response_.IndexOf(">");
        if( ei != -1 )
        {
          timestamp_ = response_.Substring(si, ei - si + 1);
        }
      }
    }


    /// <summary>
    /// 
    /// Used when connecting to POP3 with a specific transport class.
    /// 
    /// </summary>
    /// <param name="POP3Server">Name or address of POP3 server.</param>
    /// <param name="Port">Port POP3 is listening on.</param>
    /// <param name="SSLInterface">IPOP3Transport interface.</param>
    public void Connect(string POP3Server, int Port, object SSLInterface)
    {
      proto_ = (IPOP3Transport)SSLInterface;
      proto_.SetWriteToLog( new WriteToLog(this.Log) );
      this.Connect(POP3Server, Port);
    }


    /// <summary>
    /// 
    /// Deletes the specified message from the POP3 server.
    /// 
    /// </summary>
    /// <param name="pos">Ordinal position of the message.</param>
    public void DeleteMessage(int pos)
    {
      sendCommand("DELE " + pos.ToString());
    }


    /// <summary>
    /// 
    /// Disconnects from POP3 server and resets client class for new connection.
    /// 
    /// </summary>
    public void Disconnect()
    {
      int timeout = proto_.GetTimeoutValue();

      try 
      {
        sendCommand("QUIT");
        proto_.Shutdown( SocketShutdown.Both );
      }
      catch(Exception) 
      {
      }

      proto_.Close();

      proto_ = new MimeVex.Mail.Pop3.NotSSL();
      proto_.SetWriteToLog( new WriteToLog(this.Log) );
      proto_.SetTimeoutValue( timeout ); // maintain user timeout	
      cancelled_ = false;
    }


    /// <summary>
    /// 
    /// Retrieves number of lines from top of the message.
    /// 
    /// </summary>
    /// <param name="OrdinalPosition">Ordinal position of the message.</param>
    /// <param name="OutStream">Stream to write message to.</param>
    /// <param name="Lines">Number of lines to retrieve from top of the message.</param>
    public void DownloadHeader(int OrdinalPosition, Stream OutStream, int Lines) 
    {
      try 
      {
        int i = 0;

        int total = GetMessageSize(OrdinalPosition);
        proto_.send("TOP " + OrdinalPosition + " " + Lines + "\r\n", true);
        TransportReader tr = new TransportReader(proto_);

        response_ = tr.GetLine();
        this.Log( response_ );
        if (response_ == null || response_.StartsWith("+") == false) 
        {
          throw new POP3ProtocolException( response_ );
        }

        byte[] bArray = tr.GetBytes();
        while (bArray.Length > 0) 
        {
          // check for EOM
          if (bArray[0] == System.Convert.ToByte('.') && bArray.Length == 3) // EOM
          {
            break;
          }
          else 
          {
            int start = 0;
            if (bArray[0] == System.Convert.ToByte('.')) 
            {
              start = 1;
            }
            OutStream.Write(bArray, start, bArray.Length-start );
          }

          bArray = tr.GetBytes();    

          // go ahead and send status if there is an event registered
          if (downloadStatus_ != null) 
          {
            i += bArray.Length;
            if (i > total) 
            {
              total = i;
            }

            downloadStatus_(total, i);
          }
        }
 
        if (downloadStatus_ != null) 
        {
          downloadStatus_(i, i);
        }
      }
      catch( Exception e )
      {    
        if( cancelled_ == true )
        {
          throw new POP3CancelException("Operation was cancelled.");
        }
        else
        {
          throw e;
        }
      }
    }


    /// <summary>
    /// 
    /// Retrieves specified message.
    /// 
    /// </summary>
    /// <param name="OrdinalPosition">Ordinal message number.</param>
    /// <param name="OutStream">Stream to receive message data.</param>
    public void DownloadMessage(int OrdinalPosition, Stream OutStream) 
    {
      try
      {
        int i = 0;
        int icur = 0;

        if (downloadStatus_ != null) // status updates enabled. store size to free up socket.
        {
          i = GetMessageSize(OrdinalPosition);
        }

        proto_.send("RETR " + OrdinalPosition + "\r\n", true);
        TransportReader tr = new TransportReader(proto_);

        response_ = tr.GetLine();
        this.Log( response_ );
        if (response_ == null || response_.StartsWith("+") == false) 
        {
          throw new POP3ProtocolException( response_ );
        }

        byte[] bArray = tr.GetBytes();
        while (bArray.Length > 0) 
        {
          // check for EOM
          if (bArray[0] == System.Convert.ToByte('.') && bArray.Length == 3)
          {
            break;
          }
          else 
          {
            int start = 0;
            if (bArray[0] == System.Convert.ToByte('.')) 
            {
              start = 1;
            }
            OutStream.Write( bArray, start, bArray.Length - start );
          }

          bArray = tr.GetBytes(); 

          // go ahead and send status if there is an event registered
          if (downloadStatus_ != null) 
          {
            icur += bArray.Length;
            if (icur > i) 
            {
              i = icur;
            }

            downloadStatus_(i, icur);
          }
        }
 
        if (downloadStatus_ != null) 
        {
          downloadStatus_(icur, icur);
        }
      }
      catch( Exception e )
      {  
        if( cancelled_ == true )
        {
          throw new POP3CancelException("Operation was cancelled.");
        }
        else
        {
          throw e;
        }
      }
    }


    /// <summary>
    /// 
    /// Gets number of messages waiting in mailbox.
    /// 
    /// </summary>
    /// <returns>Number of messages waiting.</returns>
    public int GetMessageCount() 
    {
      int MessageSize = 0;
      return (this.GetMessageCount(ref MessageSize));
    }


    /// <summary>
    /// 
    /// Gets number of messages waiting in mailbox.
    /// 
    /// </summary>
    /// <param name="MessageSize">Total bytes of messages in mailbox.</param>
    /// <returns>Integer representing number of messages in mailbox.</returns>
    public int GetMessageCount(ref int MessageSize) 
    {
      this.sendCommand("STAT");
      int MCount;
      try 
      {
        string[] sArray = response_.Split(' ');
        MessageSize = Convert.ToInt32(sArray[2]);
        MCount = Convert.ToInt32(sArray[1]);
      }
      catch(Exception e) 
      {
        throw new POP3ParseException("Error parsing response. " + response_, e);
      }
      return MCount;
    }


    /// <summary>
    /// 
    /// Gets unique message id of the specified message.
    /// 
    /// </summary>
    /// <param name="pos">ordinal message number.</param>
    /// <returns>string representing unique message id.</returns>
    public string GetMessageID(int pos)
    {
      this.sendCommand("UIDL " + pos.ToString());
      string uid;
      try 
      {
        uid = response_.Split(' ')[2].Trim();
      }
      catch(Exception e) 
      {
        throw new POP3ParseException("Error parsing response. " + response_, e);
      }
      return uid;
    }


    /// <summary>
    /// 
    /// Gets a list of unique message ids.
    /// 
    /// </summary>
    /// <returns>Message id collection.</returns>
    public MessageIDCollection GetMessageIDCollection() 
    {
      MessageIDCollection uids;
      MessageIDCollection tmpuids = new MessageIDCollection();

      try 
      {
        TransportReader tr = new TransportReader(proto_);
        proto_.send("UIDL\r\n", true);
        response_ = tr.GetLine();
        this.Log( response_ );
        if (response_ == null || response_.StartsWith("+") == false) 
        {
          throw new POP3ProtocolException( response_ );
        }

        // read in first message id
        response_ = tr.GetLine();
        this.Log( response_ );

        while (response_ != null && response_ != ".") 
        {
          string[] tmparr = response_.Split(' ');
          MessageID uid = new MessageID();
          uid.UniqueID = tmparr[1];
          uid.OrdinalPosition = Convert.ToInt32(tmparr[0]);
          tmpuids.Add(uid);

          response_ = tr.GetLine();
          this.Log( response_ );
        }

        uids = tmpuids;
      }
      catch( Exception e )
      {
        if( cancelled_ == true )
        {
          throw new POP3CancelException("Operation was cancelled.");
        }
        else
        {
          throw e;
        }
      }

      return uids;
    }


    /// <summary>
    /// 
    /// Gets size of the specified message.
    /// 
    /// </summary>
    /// <param name="pos">Ordinal position of the message.</param>
    /// <returns>integer representing nuber of bytes in message.</returns>
    public int GetMessageSize(int pos) 
    {
      this.sendCommand("LIST " + pos.ToString());
      int msgsize;
      try 
      {
        msgsize = Convert.ToInt32(response_.Split(' ')[2]);
      }
      catch(Exception e) 
      {
        throw new POP3ParseException("Error parsing response. " + response_, e);
      }
      return msgsize;
    }


    /// <summary>
    /// 
    /// Gets list of messages and their size.
    /// 
    /// </summary>
    /// <returns>Message size collection.</returns>
    public MessageSizeCollection GetMessageSizeCollection() 
    {
      MessageSizeCollection msgsizes;
      MessageSizeCollection tmpmsgsizes = new MessageSizeCollection();

      try 
      {

        proto_.send("LIST\r\n", true);
        TransportReader tr = new TransportReader(proto_);
        response_ = tr.GetLine();
        this.Log( response_ );
        if (response_ == null || response_.StartsWith("+") == false) 
        {
          throw new POP3ProtocolException( response_ );
        }

        // read in first message size
        response_ = tr.GetLine();
        this.Log( response_ );
        while (response_ != null && response_ != ".") 
        {
          string[] tmparr = response_.Split(' ');
          MessageSize msgsize = new MessageSize();
          msgsize.Size = Convert.ToInt32(tmparr[1]);
          msgsize.OrdinalPosition = Convert.ToInt32(tmparr[0]);
          tmpmsgsizes.Add(msgsize);

          response_ = tr.GetLine();
          this.Log( response_ );
        }

        msgsizes = tmpmsgsizes;
      }
      catch( Exception e )
      {
        if( cancelled_ == true )
        {
          throw new POP3CancelException("Operation was cancelled.");
        }
        else
        {
          throw e;
        }
      }

      return msgsizes;
    }


    /// <summary>
    /// 
    /// Gets last message access.
    /// 
    /// </summary>
    /// <returns>Ordinal position of newly accessed messages.</returns>
    public int Last()
    {
      this.sendCommand("LAST");
      int msgno;
      try 
      {
        msgno = Convert.ToInt32(response_.Split(' ')[1]);
      }
      catch(Exception e) 
      {
        throw new POP3ParseException("Error parsing response. " + response_, e);
      }
      return msgno;
    }


    /// <summary>
    /// 
    /// Logs client activity.
    /// 
    /// </summary>
    /// <param name="str">Line to add to log file.</param>
    /// <returns></returns>
    private int Log(string str) 
    {
      if( protocolLog_ != null )
      {
        protocolLog_( str );
      }

      if (log_name_ != null && log_name_.Trim() != "") 
      {
        FileStream fs = null;
        StreamWriter s = null;
        try 
        {
          fs = File.Open(log_name_, FileMode.Append, FileAccess.Write, FileShare.Read);
          s = new StreamWriter(fs);
          s.WriteLine( str.Trim( new Char [] {'\r', '\n'} ) );          
        }
        catch (Exception) 
        {
        }
        finally 
        {
          if (s != null) s.Close();
          if (fs != null) fs.Close();
        }
      }
      return 0;
    }

    /// <summary>
    /// 
    /// Logs in to POP3 server using USER/PASS.
    /// 
    /// </summary>
    /// <param name="name">Name of the POP3 account.</param>
    /// <param name="pass">Password of the POP3 account.</param>
    public void Login(string name, string pass) 
    {
      this.Login(name, pass, AuthMode.Degrade);
    }


    /// <summary>
    /// 
    /// Logs in to POP3 server.
    /// 
    /// </summary>
    /// <h3>Authorization modes</h3>
    /// The Login methods supports these methods of POP3 authorization.
    /// <p>
    /// <dl>
    /// <dt>user</dt><dd> Logs in and passes the POP3 username and password in the clear.</dd>
    /// <p>
    /// <dt>APOP</dt><dd> Logs in and passes the POP3 username and an MD5 hash of the server timestamp and pass.</dd>
    /// <p>
    /// <dt>AUTH LOGIN</dt><dd> Logs in and passes the base64 encoded username and pass.</dd>
    /// <p>
    /// <dt>CRAM-MD5</dt><dd> Similar to APOP except uses HMAC-MD5.</dd>
    /// </dl>
    /// <p>
    /// 
    /// <p />
    /// <h4>Example usage:</h4>
    /// <blockquote>
    /// MyPOPClient.Login("nntp_user", "password123", AuthMode.CramMD5);
    /// </blockquote>
    /// <p />
    /// <p />
    /// 
    /// <param name="name">Name of the POP3 account.</param>
    /// <param name="pass">Password of the POP3 account.</param>
    /// <param name="mode">Authentication Mode.</param>
    public void Login(string name, string pass, AuthMode mode) 
    {
      switch( mode )
      {
        case AuthMode.APOP:
        {
          // Create a new MD5CryptoServiceProvider object.
          System.Security.Cryptography.MD5CryptoServiceProvider MD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

          byte[] tgt = System.Text.Encoding.ASCII.GetBytes(timestamp_ + pass);
          byte[] buf = MD5.ComputeHash(tgt);

          this.sendCommand("APOP " + name + " " + BitConverter.ToString(buf).Replace("-", "").ToLower());
        }
          break;
      
        case AuthMode.AuthLogin:
        {
          try 
          {
            // send auth command.
            this.sendCommand("AUTH LOGIN");

            // send base 64 encoded name/pass.
            this.sendCommand(System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(name)));
            this.sendCommand(System.Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(pass)), false);
          }
          catch( Exception e ) 
          {
            throw new POP3AuthenticationException( response_, e );
          }
        }
          break;
 
        case AuthMode.CramMD5:
        {
          // send AUTH command
          this.sendCommand("AUTH CRAM-MD5");

          // decode base64 to get base
          byte[] baseb = System.Convert.FromBase64String( response_.Substring("+ ".Length) );

          string b64 = System.Text.Encoding.ASCII.GetString(baseb);

          // to get timestamp from MD5 string.
          int si = b64.IndexOf("<");
          if( si != -1 )
          {
            int ei = b64.IndexOf(">");
            if( ei != -1 )
            {
              b64 = b64.Substring(si, ei - si + 1);
            }
            else
            {
              throw new POP3AuthenticationException("Error decoding CRAM-MD5 response.");
            }
          }
          else
          {
            throw new POP3AuthenticationException("Error decoding CRAM-MD5 response.");
          }

          // convert to byte array and perform hmac with md5 transform.
          byte[] nonceb = System.Text.Encoding.ASCII.GetBytes(b64);
          byte[] keyb = System.Text.Encoding.Default.GetBytes(pass);
          byte[] md5output;

          // compute hash
          HMAC hmac = new HMAC(new System.Security.Cryptography.MD5CryptoServiceProvider(), keyb);
          md5output = hmac.ComputeHash(nonceb);

          // encode in hex
          System.Text.StringBuilder sb = new System.Text.StringBuilder();
          sb.Append( name + " " );

          for (int i = 0; i < md5output.Length; i++)
          {
            sb.Append( String.Format("{0:x2}", md5output[i]) );
          }

          String cram = System.Convert.ToBase64String( System.Text.Encoding.ASCII.GetBytes(sb.ToString()));

          // send base encode
          this.sendCommand( cram );
        }
          break;

        case AuthMode.Degrade:
        default:
        {
          // try at the user level...
          this.sendCommand("USER " + name);
          try 
          {
            this.sendCommand("PASS " + pass, false);
          }
          catch( POP3ProtocolException )
          {
            throw new POP3AuthenticationException( response_ );
          }
        }
          break;
      }
    }


		
    /// <summary>
    /// 
    /// No operation. This often keeps the server communication open .
    /// 
    /// </summary>
    public void Noop()
    {
      this.sendCommand("NOOP");
    }


    /// <summary>
    /// 
    /// Resets the server-connection for a new try.
    /// 
    /// </summary>
    public void Reset()
    {
      this.sendCommand("RSET");
    }


    /// <summary>
    /// 
    /// sendCommand() is the workhorse and sends all POP3 commands to the server. If there is a specific LogFile defined, sendCommand writes to the file the command and the servers response. 
    /// 
    /// </summary>
    /// <param name="str">POP3 Command line.</param>
    /// <returns></returns>
    private int sendCommand(string str)
    {
      return sendCommand(str, true);
    }


    /// <summary>
    /// 
    /// Sends a POP3 command, optionally keeping the command line out of the log.
    /// 
    /// </summary>
    /// <param name="str">POP3 Command line.</param>
    /// <param name="logit">Whether the command line is logged.</param>
    /// <returns></returns>
    private int sendCommand(string str, bool logit)
    {

      response_ = "";
      try 
      {
        proto_.send(str + "\r\n", logit);
        proto_.recv(ref response_, 4096);

        this.Log( response_ );
        if( response_.StartsWith("+") != true )
        {
          throw new POP3ProtocolException( response_ );
        }
      }
      catch( POP3InnerException sie )
      {
        if( cancelled_ == true )
        {
          throw new POP3CancelException("Operation was cancelled.");
        }
        else
        {
          throw new POP3ConnectionException( sie.Message, sie );
        }
      }
      catch( Exception e )
      {
        if( cancelled_ == true )
        {
          throw new POP3CancelException("Operation was cancelled.");
        }
        else
        {
          throw e;
        }
      }

      return 0;
    }


    public event POP3DownloadStatus DownloadStatus 
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { downloadStatus_ += value;}
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { downloadStatus_ -= value;}
    }

    public event POP3ProtocolLog ProtocolLog
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { protocolLog_ += value;}
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { protocolLog_ -= value; }
    }


    #endregion
  }

}
