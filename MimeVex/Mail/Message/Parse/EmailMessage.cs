using System;
using System.IO;
using System.Text;

namespace MimeVex.Mail.Message.Parse
{
  /// <summary>
  /// 
  /// A received message: its header fields, folded lines joined, and its body, as they arrived.
  /// 
  /// </summary>
  public class EmailMessage
  {
    private string subject_;
    private string from_;
    private string body_;

    public EmailMessage(Stream stream)
    {
      string text = new StreamReader(stream, Encoding.UTF8).ReadToEnd().Replace("\r\n", "\n");
      int split = text.StartsWith("\n") ? 0 : text.IndexOf("\n\n");
      string header = split == -1 ? text : text.Substring(0, split);
      body_ = split == -1 ? "" : text.Substring(split + (split == 0 ? 1 : 2)).Replace("\n", "\r\n");

      // a line that starts with white space continues the field before it.
      foreach( string field in header.Replace("\n ", " ").Replace("\n\t", "\t").Split('\n') )
      {
        int colon = field.IndexOf(':');
        if( colon == -1 )
          continue;
        string name = field.Substring(0, colon).Trim();
        string value = field.Substring(colon + 1).Trim();
        if( subject_ == null && String.Compare(name, "Subject", true) == 0 )
          subject_ = value;
        else if( from_ == null && String.Compare(name, "From", true) == 0 )
          from_ = value;
      }
    }

    public string Subject
    {
      get { return subject_; }
    }

    public string From
    {
      get { return from_; }
    }

    /// <summary>
    /// The body text as it arrived, lines ended by CRLF.
    /// </summary>
    public string Body
    {
      get { return body_; }
    }
  }
}
