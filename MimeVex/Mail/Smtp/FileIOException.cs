using System;

namespace MimeVex.Mail.Smtp
{
  /// <summary>
  ///   This exception occurs during an error reading from or writing to 
  ///   a file.
  /// </summary>
  public class FileIOException : Exception 
  {
    public FileIOException( string s ) : base( s )
    { }
    /// <summary>
    /// Use this overload to keep the original I/O exception as InnerException.
    /// </summary>
    public FileIOException( string s, Exception e ) : base( s, e )
    { }
  }
}
