/*
 * Implements the SMTP transport over a plain TCP socket, with the class itself being the socket.
 * connect resolves the server to an IPv4 endpoint and wraps the socket in a NetworkStream and one
 * StreamReader. send encodes text or bytes and writes them with Socket.Send, and recv reads one
 * whole SMTP reply through that reader. connect must run before recv, because reader_ is only
 * created there. Failures surface as SMTPInnerException and are passed to the log delegate when
 * one is set; the byte-array send is the exception and rethrows the socket error unchanged.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;


namespace MimeVex.Mail.Smtp
{
	/// <summary>
	///  This class contains client methods that allows you to use the .NET Framework Network Stream as an SMTP client. 
	/// </summary>
	internal class NotSSL : Socket, ISMTPTransport
	{
		#region private/protected

    private NetworkStream stream_;
    // One reader for the whole connection: a reader made per reply would drop the replies it read
    // ahead, as pipelined replies arrive together.
    private StreamReader reader_;
    /// <summary>
    /// Log callback set through SetWriteToLog. It is null until then, and every use checks for
    /// null, so logging stays optional.
    /// </summary>
    private WriteToLog logger_;

    #endregion

    #region public
		
    public NotSSL() : base( System.Net.Sockets.AddressFamily.InterNetwork, 
                            System.Net.Sockets.SocketType.Stream, 
                            System.Net.Sockets.ProtocolType.Tcp ) 
    {
      logger_ = null;
    }
	

    public NotSSL(ProtocolType pt) : base( System.Net.Sockets.AddressFamily.InterNetwork, 
                                           System.Net.Sockets.SocketType.Stream, 
                                           pt ) 
    {
      logger_ = null;
    }


    /// <summary>
    /// Returns 1 whatever the argument; the file and stream transports return 2.
    /// </summary>
    public int ActiveProtocol(int i)
    {
      return 1;
    }


    public long connect(string server, int port)
    {
      IPEndPoint endpt = null;

      // Text with no letters is parsed directly as an address; anything else goes through DNS.
      if( isIpAddress(server) == true )
      {
        try
        {
          endpt = new IPEndPoint(IPAddress.Parse(server), port);
        }
        catch( Exception )
        {
          throw new SMTPInnerException("DNS Error IP to EndPoint");
        }
      }
      else
      {
        try
        {
          // Only the first address of the host entry is used. Any failure in this block, including
          // the null check below, leaves as the same DNS error.
          IPHostEntry hostent = Dns.GetHostByName( server );

          if( hostent == null )
          {
            if( logger_ != null )
            {
              logger_("DNS Error GetHostByName\r\n");
            }
          
            throw new SMTPInnerException("DNS Error GetHostByName");
          }

          endpt = new IPEndPoint(hostent.AddressList[0], port);
        }
        catch( Exception )
        {
          throw new SMTPInnerException("DNS Error GetHostByName");
        }
      }

      if( endpt == null )
      {
        if( logger_ != null )
        {
          logger_("IPEndPoint error. \r\n");
        }

        throw new SMTPInnerException("Error invalid IPEndPoint.");
      }

      try 
      {
        // connect
        Connect(endpt);
        // The stream and reader are made only after Connect succeeds, and recv reads through
        // reader_.
        stream_ = new NetworkStream(this);
        reader_ = new StreamReader(stream_);
      }
      catch( Exception )
      {
        if( logger_ != null )
        {
          logger_("Error connecting to server " + server);
        }
              
        throw new SMTPInnerException("Error connecting to server " + server);
      }

      return 0;
    }


    /// <summary>
    /// 
    /// Flushes NetworkStream ( not flushable really ).
    /// 
    /// </summary>
    public void Flush()
    {
      // flush it
      if( stream_ != null )
      {
        stream_.Flush();
      }
    }


    public StreamReader getReader()
    {
      // Returns a new reader with KOI8-R encoding over the same stream, separate from reader_,
      // which uses the StreamReader default encoding.
      return new StreamReader( stream_, System.Text.Encoding.GetEncoding("KOI8-R") );
    }

    public int GetTimeoutValue()
    {
      // Reads only the send timeout. SetTimeoutValue sets both timeouts to one value, so this
      // reflects both when they were set through it.
      return Convert.ToInt32( this.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout) );
    }
    
    public bool IsConnected()
    {
      return Connected;
    }
    private bool isIpAddress(string name)
    {
      for (int i = 0; i != name.Length; i++)
      {
        if (char.IsLetter(name, i) && (name[i] != '.'))
        {
          return false;
        }
      }
      return true;
    }


    void ISMTPTransport.Close() 
    { 
      base.Close();
    }

    int ISMTPTransport.Receive(byte[] buffer, int size, SocketFlags flags) 
    { 
      return base.Receive(buffer, size, flags); 
    }

    void ISMTPTransport.Shutdown(SocketShutdown how) 
    { 
      base.Shutdown(how); 
    }

    /// <summary>
    /// Reads one SMTP reply line by line and returns it in str, with each line ended by CRLF. size
    /// only sets the builder's starting capacity at 1.5 times its value, so 4096 gives 6144.
    /// </summary>
    public int recv(ref string str, int size)
    {
      if( Connected != true )
      {
        throw new SMTPInnerException("Socket not connected. Either you did not call connect or the connection was closed.");
      }

      try
      {
        // create a small buffer to allow for crlf's
        StringBuilder sb = new StringBuilder( (int)(size * 1.5) );

        // read in data line by line.
        string line = reader_.ReadLine();
        // A null line means the stream ended before any reply; the exception thrown here is
        // rewrapped by the catch below.
        if( line == null )
        {
          throw new SMTPInnerException("Error receiving data from socket. ");
        }

        // check for preinitial crlf
        if( line.Length <= 0 )
        {
          // One empty leading line is skipped. A second empty line would be taken as the whole
          // reply, "\r\n".
          line = reader_.ReadLine();
        }

        while( true )
        {
          // A line whose fourth character is '-' continues the reply, so "250-SIZE 1000" reads on
          // and "250 OK" ends it. If the stream ends mid-reply, the null line throws on Length and
          // surfaces as SMTPInnerException.
          sb.Append( line );
          sb.Append( "\r\n" );

          // MULTI
          if( (line.Length > 3) && (line.Substring(3, 1) == "-") )
          {
            // get next line
            line = reader_.ReadLine();
          }
          else // we are done
          { 
            str = sb.ToString();
            if( logger_ != null )
            {
              logger_( str );
            }

            break;
          }
        }
      }
      catch( Exception e )
      {
        if( logger_ != null )
        {
          logger_( "Error receiving data from socket. " + e.ToString() );
        }

        throw new SMTPInnerException("Error receiving data from socket.");
      } 

      return 0;
    }


    public long send( string str, bool log )
    {
      return send( str, log, System.Text.Encoding.ASCII );
    }

    /// <summary>
    /// Writes the first size bytes without logging them and, unlike the string overloads, rethrows
    /// the original exception.
    /// </summary>
    public long send( byte[] bytes, int size)
    {
      try 
      {
        // write it
        return Send(bytes, size, 0);
      }
      catch( Exception e )
      {
        if( logger_ != null )
        {
          logger_("Error sending data to socket. " + e.ToString());
        }

        throw e;
      }    
    }
    
    /// <summary>
    /// The log flag only decides whether the text itself is logged; errors are logged either way.
    /// The two-argument overload defaults to ASCII.
    /// </summary>
    public long send(string str, bool log, Encoding encoding)
    {
      if( Connected != true )
      {
        throw new SMTPInnerException("Socket not connected. Either you did not call connect or the connection was closed.");
      }

      try 
      {
        // get the bytes
        byte[] bar = encoding.GetBytes(str.ToCharArray());
        if( logger_ != null )
        {
          if( log == true ) logger_(str);
        }

        // write it
        return Send(bar, 0, bar.Length, 0);
      }
      catch( Exception e )
      {
        if( logger_ != null )
        {
          logger_("Error sending data to socket. " + e.ToString());
        }

        throw new SMTPInnerException( "Error writing to socket." );
      }
    }

    /// <summary>
    /// Sets the receive and send timeouts to the same value, in milliseconds as Socket options
    /// take.
    /// </summary>
    public void SetTimeoutValue(int t)
    {
      SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, t);
      SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, t);
    }
    
    public void SetWriteToLog( object log )
    {
      logger_ = (WriteToLog)log;
    }

    public bool StartedTLS()
    {
      return false;
    }
    #endregion
  }

}
