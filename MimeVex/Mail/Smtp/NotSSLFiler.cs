/*
 * Stands in for the SMTP transport by writing all outgoing traffic to a file or a supplied stream
 * instead of a socket. Text goes through a buffered StreamWriter with CRLF newlines, while raw and
 * encoded bytes go straight to the stream. Network calls do nothing or return zero, false or an
 * empty reply. SetFilename or SetStream must be called before any send.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace MimeVex.Mail.Smtp
{
	/// <summary>
	/// This class implements client methods that write all traffic to a file for debugging.
	/// </summary>
	internal class NotSSLFiler : ISMTPTransport
	{
    #region private/protected

    private Stream stream_;
    private TextWriter writer_;

    #endregion

    #region public

		public NotSSLFiler()
		{
			// Both fields are still null here, so this call does nothing.
			Close();
		}
		
    public int ActiveProtocol(int i)
    {
      // not encrypted.
      return 2;
    }


    public void clear()
    {
      // Drops the references without closing them.
      stream_ = null;
      writer_ = null;
    }

    public void Close()
    {
      if( writer_ != null )
      {
        writer_.Close();
      }

      if( stream_ != null )
      {
        stream_.Close();
      }
    }

    public long connect(string server, int port)
    {
      return 0;
    }
    
    public void Flush()
    {
      // flush it
      if( writer_ != null )
      {
        writer_.Flush();
      }
    }

    public int GetTimeoutValue()
    {
      return 0;
    }
    
    public bool IsConnected()
    {
      return false;
    }
    
    public void quit()
    {
      Close();
    }
    
    public int Read(byte[] bytes, int num)
    {
      // The count actually read is discarded and 0 is returned.
      stream_.Read(bytes, 0, num);
      return 0;
    }
    
    public int Receive(byte[] buffer, int size, SocketFlags flags)
    {
      return 0;
    }
    
    public int recv(ref string str, int size)
    {
      str = "";
      return 0;
    }
    
    public long send(byte[] bytes, int size)
    {
      Flush(); // text written before goes first
      stream_.Write(bytes, 0, size);
      return 0;
    }
    
    public long send(string str, bool log)
    {
      // Buffered; it reaches the stream on Flush, Close or the next byte send.
      writer_.Write( str );
      return 0;
    }
    
    public long send(string str, bool log, Encoding encoding)
    {
      byte[] bData = encoding.GetBytes( str );
 
      // write it, after the text written before
      Flush();
      stream_.Write( bData, 0, bData.Length );
      return 0;
    }

    public int SetFilename(string filename)
    {
      // FileMode.Create replaces any existing file of that name.
      stream_ = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
      writer_ = new StreamWriter( stream_ );
      writer_.NewLine = "\r\n";
      return 0;
    }
    
    public int SetStream(Stream stream)
    {
      stream_ = stream;
      // A null stream leaves any earlier writer in place.
      if( stream_ != null )
      {
        writer_ = new StreamWriter( stream_ );
        writer_.NewLine = "\r\n";
      }
      return 0;
    }
    
    public void SetTimeoutValue(int t)
    {
    }
    
    public void SetWriteToLog( object log )
    {
    }

    public void Shutdown( SocketShutdown how )
    {
    }
    
    public bool StartedTLS()
    {
      return false;
    }
    #endregion
  }
}
