/*
 * Routes work to the WPF UI thread. App hands in the dispatcher and marks its startup thread;
 * SyncCall then runs an action inline on that thread, and from any other thread queues it with
 * BeginInvoke without waiting.
 */
namespace TelteRo
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows.Threading;

    public static class GuiSync
    {
        #region Fields

        /// <summary>
        /// Each thread has its own copy, which stays false until that thread calls
        /// MarkThisThreadAsUI.
        /// </summary>
        [ThreadStatic] private static bool isUIThread;

        private static Dispatcher guiDispatcher;

        #endregion 

        #region Properties

        /// <summary>
        /// Gets a value indicating whether current thread is UI thread or not.
        /// </summary>
        public static bool IsUITthread
        {
            get { return isUIThread; }
        }

        public static Dispatcher GuiDispatcher
        {
            get
            {
                return guiDispatcher;
            }

            private set
            {
                guiDispatcher = value;
            }
        } 
        #endregion 

        #region Public Methods
        
        /// <summary>
        /// Mark current thread as UI thread.
        /// </summary>
        public static void MarkThisThreadAsUI()
        {
            var currentThread = Thread.CurrentThread;

            // Background threads are rejected; the UI thread of a WPF app is a foreground thread.
            if (currentThread.IsBackground)
            {
                throw new InvalidOperationException("Background thread can not be marked as UI thread.");
            }

            isUIThread = true;
        }

        public static void CallLater(Action action)
        {
            if (action == null)
            {
                return;
            }

            var guiDispatcher = GuiDispatcher;
            // Before ChangeGuiDispatcher is called there is no dispatcher, so the action runs at
            // once on the calling thread.
            if (guiDispatcher.IsNull())
            {
                Debug.WriteLine("GuiSync.SyncCall()> Dispatcher IS NULL; ", Thread.CurrentThread.Name);
                action();
                return;
            }

            // Queues the action and returns without waiting; its exceptions surface on the
            // dispatcher thread.
            guiDispatcher.BeginInvoke(action);
        }

        public static void SyncCall(Action action)
        {
            if (action == null)
            {
                return;
            }

            if (IsUITthread)
            {
                action();
                return;
            }

            // From a non-UI thread the action is only queued, so code after SyncCall may run
            // before it.
            CallLater(action);
        }

        #endregion Public Methods

        #region Package-Private Methods

        /// <summary>
        /// Provides a new <see cref="GuiDispatcher"/>.
        /// </summary>
        /// <param name="value">New value of <see cref="GuiDispatcher"/>.</param>
        public static void ChangeGuiDispatcher(Dispatcher value)
        {
            // App sets this in OnAppStartup, just before marking the UI thread.
            GuiDispatcher = value;
        }


        #endregion Package-Private Methods
    }
}
