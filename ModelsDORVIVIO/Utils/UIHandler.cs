using System;
using Xamarin.Forms;

namespace ModelsDORVIVIO.Utils
{
    public static class UIHandler
    {
        /// <summary>
        /// Runs the action on the main thread; the second argument is not used.
        /// </summary>
        public static void RunOnUI(Action action, object sender = null)
        {
            Device.BeginInvokeOnMainThread(action);
        }
    }
}
