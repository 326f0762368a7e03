using System.Net.Sockets;
using MimeVex.Mail.SSL;

namespace MimeVex.Mail.Pop3
{
  /// <summary>
  /// 
  /// Splits what a transport receives into CRLF-terminated lines.
  /// 
  /// </summary>
  internal class TransportReader
  {
    private IPOP3Transport proto_;
    private BufferSplitter buffer_ = new BufferSplitter();
    private byte[] chunk_ = new byte[4096];

    public TransportReader(IPOP3Transport proto)
    {
      proto_ = proto;
    }

    /// <summary>
    /// Receives until a whole line is buffered; gives its index, or -1 when the connection ends
    /// first.
    /// </summary>
    private int Fill()
    {
      int end = buffer_.IndexOfNewLine();
      while( end == -1 )
      {
        int n = proto_.Receive(chunk_, chunk_.Length, SocketFlags.None);
        if( n <= 0 )
          return -1;
        end = buffer_.Grow(chunk_, n).IndexOfNewLine();
      }
      return end;
    }

    /// <summary>
    /// The next line without its CRLF, or null when the connection ends first.
    /// </summary>
    public string GetLine()
    {
      int end = Fill();
      if( end == -1 )
        return null;
      string line = buffer_.ShiftToString(end);
      buffer_.Shift(2);
      return line;
    }

    /// <summary>
    /// The next line with its CRLF; what is left, or nothing, when the connection ends first.
    /// </summary>
    public byte[] GetBytes()
    {
      int end = Fill();
      return buffer_.Shift(end == -1 ? buffer_.Length : end + 2);
    }
  }
}
