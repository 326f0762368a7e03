/*
 * Writes SMTP traffic to a caller-supplied stream. String commands use the encoding given at
 * construction unless a call passes its own. There is no socket, so replies are never read and
 * connection and timeout calls are no-ops.
 */
using System.Net.Sockets;
using System.Text;
using System.IO;

namespace MimeVex.Mail.Smtp
{
	/// <summary>
	///   This class contains client methods that act as an SMTP client stream. 
	/// </summary>
	internal class NotSSLStreamer : ISMTPTransport
	{
    #region private/protected

		private Stream stream_;
    private System.Text.Encoding encoding_;

    #endregion


    #region public

		public NotSSLStreamer( Stream stream, Encoding encoding )
		{
			stream_ = null;
      stream_ = stream;
      encoding_ = encoding;
		}
		
    public int ActiveProtocol(int i)
    {
      // Not secured.
      return 2;
    }

    public void clear()
    {
      // After this, sends fail until SetStream supplies a new stream.
      stream_ = null;
    }

    /// <summary>
    /// Leaves the stream open; the caller that supplied it closes it.
    /// </summary>
    public void Close()
    {
    }

    public long connect(string server, int port)
    {
      return 0;
    }

    public void Flush()
    {
      // flush it
      if( stream_ != null )
      {
        stream_.Flush();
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
      this.Close();
    }
    
    public int Receive(byte[] buffer, int size, SocketFlags flags)
    {
      return 0;
    }
    
    public int recv(ref string str, int size)
    {
      // Returns a null reply, where the file transport returns an empty string.
      str = null;
      return 0;
    }
    
    public long send( string str, bool log )
    {
      // The log flag is ignored; nothing here logs.
      byte[] bData = encoding_.GetBytes( str );
 
      // write it
      stream_.Write( bData, 0, bData.Length );
      return 0;
    }

    public long send(byte[] bytes, int size)
    {
      // Writes with no flush; Flush forwards to the stream.
      stream_.Write( bytes, 0, size );
      return 0;
    }
    
    public long send(string str, bool log, Encoding encoding)
    {
      byte[] bData = encoding.GetBytes( str );
 
      // write it
      stream_.Write( bData, 0, bData.Length );
      return 0;
    }
    
    public void SetStream( Stream stream )
    {
      stream_ = stream;
    }

    public void SetTimeoutValue( int t )
    {
    }
    
    public void SetWriteToLog( object log )
    {
    }

    public void Shutdown(SocketShutdown how)
    {
    }
    
    public bool StartedTLS()
    {
      return false;
    }
    #endregion
  }
}
