using System;

namespace Torritix.Services.PHome.SharedLibrary
{
    public static class DelegateExtensions
    {
        /// <summary>
        /// Starts an event handler taken from an invocation list on a pool thread, as the service
        /// raises its job events without waiting for them
        /// </summary>
        public static IAsyncResult BeginInvoke(this Delegate handler, object sender, EventArgs e, AsyncCallback callback, object state)
        {
            return ((EventHandler)handler).BeginInvoke(sender, e, callback, state);
        }
    }
}
