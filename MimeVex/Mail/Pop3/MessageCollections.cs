using MimeVex.Mail.Common;

namespace MimeVex.Mail.Pop3
{
  /// <summary>
  ///   The unique id of one message.
  /// </summary>
  public class MessageID
  {
    public string UniqueID;
    public int OrdinalPosition;
  }

  public class MessageIDCollection : Collection
  {
    public void Add(MessageID id)
    {
      pArray.Add( id );
    }

    public MessageID this[ int index ]
    {
      get { return (MessageID)pArray[ index ]; }
    }
  }

  /// <summary>
  ///   The size in bytes of one message.
  /// </summary>
  public class MessageSize
  {
    public int Size;
    public int OrdinalPosition;
  }

  public class MessageSizeCollection : Collection
  {
    public void Add(MessageSize size)
    {
      pArray.Add( size );
    }

    public MessageSize this[ int index ]
    {
      get { return (MessageSize)pArray[ index ]; }
    }
  }
}
