namespace MimeVex.Mail.Smtp
{
	/// <summary>
  /// 
  /// Options available with ESMTP/
  /// 
  /// </summary>
  internal class Options
  {
    public DSNReturnFlags ReturnFlags;
    public DSNNotifyFlags NotifyFlags;
    public string DSNID;
    public bool Pipelining;

    public Options()
    {
      // DSNID starts empty rather than null; the other fields keep their defaults.
      DSNID = "";
    }
  }
}
