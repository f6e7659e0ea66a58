/*
 * Process-wide logging hub: the appender calls Log, which wraps the level and text in a
 * CustomLoggerMessage, keeps it as LastLoggedMessage and raises MessageLogged for subscribers such
 * as the view model.
 */
using System;
using log4net.Core;
using log4net.Appender;

namespace TelteRo.Logging
{
	public sealed class CustomLogger
	{
		public static CustomLogger Instance
		{
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner one stops two racing first callers from each building an instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance =  new CustomLogger();
                    }
                }

                return instance;
            }
        }

        public event EventHandler<ValueEventArgs<CustomLoggerMessage>> MessageLogged;

        public CustomLoggerMessage LastLoggedMessage { get; private set; }

        private CustomLogger() 
        {
        }

        public void Log(Level level, string logMessage)
        {
            CustomLoggerMessage message = new CustomLoggerMessage(level, logMessage);
            // Stored before the event is raised, so handlers reading LastLoggedMessage already see
            // this message.
            LastLoggedMessage = message;
            OnMessageLogged(new ValueEventArgs<CustomLoggerMessage>(message));
        }

        private void OnMessageLogged(ValueEventArgs<CustomLoggerMessage> args)
        {
            EventHandlerExtensions.Raise(MessageLogged, this, args);
        }

        private static object syncRoot = new object();
        private static CustomLogger instance;
	}
}
