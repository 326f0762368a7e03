using System.Net.Sockets;

namespace MimeVex.Mail.Pop3
{
  /// <summary>
  /// 
  /// What the POP3 client sends and receives through.
  /// 
  /// </summary>
  public interface IPOP3Transport
  {
    void Close();
    long connect(string server, int port);
    int GetTimeoutValue();
    int Receive(byte[] buffer, int size, SocketFlags flags);
    int recv(ref string str, int size);
    long send(string str, bool log);
    void SetTimeoutValue(int t);
    void SetWriteToLog(object log);
    void Shutdown(SocketShutdown how);
  }

  /// <summary>
  ///   Receives the protocol traffic of a transport.
  /// </summary>
  public delegate int WriteToLog(string str);

  /// <summary>
  ///   Progress of a download: the bytes expected in all and the bytes received so far.
  /// </summary>
  public delegate void POP3DownloadStatus(int total, int current);

  /// <summary>
  ///   One line of the protocol exchange.
  /// </summary>
  public delegate void POP3ProtocolLog(string line);

  public enum AuthMode
  {
    Degrade,
    APOP,
    AuthLogin,
    CramMD5
  }
}
