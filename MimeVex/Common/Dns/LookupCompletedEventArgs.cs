/*
 * Carries the IAsyncResult of a finished lookup to event handlers; the constructor is internal, so
 * only code in this assembly can create it.
 */
namespace MimeVex.Common.Dns
{
    using System;
    public class LookupCompletedEventArgs
        : EventArgs
    {
        private IAsyncResult asyncResult;
        internal LookupCompletedEventArgs(IAsyncResult asyncResult)
        {
            this.asyncResult = asyncResult;
        }
        public IAsyncResult AsyncResult
        {
            get
            {
                return this.asyncResult;
            }
        }
    }
}
