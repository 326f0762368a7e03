namespace MimeVex.Common.Dns
{
    using System;
    /// <summary>
    /// Registration notice of the DNS component. No copy is registered, so the notice always
    /// applies: it is written to standard error once per process and never blocks a call.
    /// </summary>
    public class Dns
    {
        private static bool shown;
        internal static void ShowNagDialog()
        {
            if (!shown)
            {
                shown = true;
                Console.Error.WriteLine("MimeVex DNS component: this is an unregistered copy.");
            }
        }
    }
}
