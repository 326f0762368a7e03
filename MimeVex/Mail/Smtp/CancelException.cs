using System;

namespace MimeVex.Mail.Smtp
{
  /// <summary>
  ///   This exception is used internally to cancel threads when 
  ///   the Cancel method is called.
  /// </summary>
  public class CancelException : Exception 
  {
    public CancelException( String Description ) : base( Description ) 
    {
    }

    /// <summary>
    /// Keeps the underlying cause as InnerException alongside the cancel message.
    /// </summary>
    public CancelException( String Description, Exception Inner ) : base( Description, Inner ) 
    {
    }
  }
}
