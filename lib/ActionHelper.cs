using System;
using System.Threading;

namespace TelteRo
{
    public static class ActionHelper
    {
        /// <summary>
        /// Runs the action unless the flag says it is already running, so a call made from inside
        /// the action returns at once.
        /// </summary>
        public static void FlaggedAction(ref int flag, Action action)
        {
            if (Interlocked.CompareExchange(ref flag, 1, 0) != 0)
            {
                return;
            }

            try
            {
                action();
            }
            finally
            {
                Interlocked.Exchange(ref flag, 0);
            }
        }
    }
}
