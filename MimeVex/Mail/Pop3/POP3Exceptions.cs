using System;

namespace MimeVex.Mail.Pop3
{
  /// <summary>
  ///   Login to the POP3 server failed.
  /// </summary>
  public class POP3AuthenticationException : Exception
  {
    public POP3AuthenticationException( string str ) : base( str )
    {
    }

    /// <summary>
    /// The original exception is kept as InnerException, so the underlying cause survives being
    /// reported as this type.
    /// </summary>
    public POP3AuthenticationException( string str, Exception inner ) : base( str, inner )
    {
    }
  }

  /// <summary>
  ///   The pending operation was cancelled.
  /// </summary>
  public class POP3CancelException : Exception
  {
    public POP3CancelException( string str ) : base( str )
    {
    }

    public POP3CancelException( string str, Exception inner ) : base( str, inner )
    {
    }
  }

  /// <summary>
  ///   The connection to the POP3 server failed or was lost.
  /// </summary>
  public class POP3ConnectionException : Exception
  {
    public POP3ConnectionException( string str ) : base( str )
    {
    }

    public POP3ConnectionException( string str, Exception inner ) : base( str, inner )
    {
    }
  }

  /// <summary>
  ///   Error raised by a POP3 transport.
  /// </summary>
  public class POP3InnerException : Exception
  {
    public POP3InnerException( string str ) : base( str )
    {
    }

    public POP3InnerException( string str, Exception inner ) : base( str, inner )
    {
    }
  }

  /// <summary>
  ///   A server response could not be parsed.
  /// </summary>
  public class POP3ParseException : Exception
  {
    public POP3ParseException( string str ) : base( str )
    {
    }

    /// <summary>
    /// The inner exception keeps the text or error that failed to parse as the cause.
    /// </summary>
    public POP3ParseException( string str, Exception inner ) : base( str, inner )
    {
    }
  }

  /// <summary>
  ///   The server returned a negative response.
  /// </summary>
  public class POP3ProtocolException : Exception
  {
    public POP3ProtocolException( string str ) : base( str )
    {
    }

    public POP3ProtocolException( string str, Exception inner ) : base( str, inner )
    {
    }
  }
}
