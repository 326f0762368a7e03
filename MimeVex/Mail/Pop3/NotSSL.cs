using MimeVex.Mail.Smtp;

namespace MimeVex.Mail.Pop3
{
  /// <summary>
  /// 
  /// The POP3 transport over a plain socket: the SMTP one, with its errors raised as
  /// POP3InnerException and its log handed to the POP3 client.
  /// 
  /// </summary>
  internal class NotSSL : MimeVex.Mail.Smtp.NotSSL, IPOP3Transport
  {
    private MimeVex.Mail.Smtp.WriteToLog log_;

    long IPOP3Transport.connect(string server, int port)
    {
      try
      {
        return connect(server, port);
      }
      catch( SMTPInnerException e )
      {
        throw new POP3InnerException(e.Message, e);
      }
    }

    int IPOP3Transport.recv(ref string str, int size)
    {
      // The POP3 client logs each reply itself, so the SMTP transport logs none.
      SetWriteToLog(null);
      try
      {
        return recv(ref str, size);
      }
      catch( SMTPInnerException e )
      {
        throw new POP3InnerException(e.Message, e);
      }
      finally
      {
        SetWriteToLog(log_);
      }
    }

    long IPOP3Transport.send(string str, bool log)
    {
      try
      {
        return send(str, log);
      }
      catch( SMTPInnerException e )
      {
        throw new POP3InnerException(e.Message, e);
      }
    }

    void IPOP3Transport.SetWriteToLog(object log)
    {
      WriteToLog pop3Log = (WriteToLog)log;
      log_ = new MimeVex.Mail.Smtp.WriteToLog(str => pop3Log(str));
      SetWriteToLog(log_);
    }
  }
}
