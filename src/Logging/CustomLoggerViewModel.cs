/*
 * Display model for the log: the constructor subscribes to CustomLogger, and each logged message
 * is marshalled through GuiSync.SyncCall, inserted newest-first into Messages, announced through
 * MessageAdded and shown as LastMessage. A timer restarted on every message puts LastMessage back
 * to the default "logger" Info entry after 3 seconds without new messages. AllMessages flattens
 * the list into one text, newest line first, and a change to it is raised after each insert.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Timers;

using TelteRo.Linq;
using TelteRo.MVVM;

namespace TelteRo.Logging
{
    public class CustomLoggerViewModel : ViewModelBase
    {
        public ObservableCollection<CustomLoggerMessage> Messages
        {
            // Created on first read; the message handler and AllMessages both lock on this same
            // instance.
            get { return messages.IfDefined(
                    m => m,
                    () => messages = CreateMessages()); }
        }
        public string AllMessages
        {
            get { 
                StringBuilder sb = new StringBuilder();
                lock (Messages) {
                    foreach (CustomLoggerMessage message in Messages.ExceptNulls()) {
                        sb.AppendLine(message.Message);
                    }
                }
                return sb.ToString(); }
        }
        public CustomLoggerMessage LastMessage {
            get { return lastMessage; }
            set { SetPropertyField(ref lastMessage, value, nameof(LastMessage)); }
        }

        public event EventHandler<ValueEventArgs<CustomLoggerMessage>> MessageAdded;

        protected virtual void OnMessageAdded(ValueEventArgs<CustomLoggerMessage> args)
        {
            EventHandlerExtensions.Raise(MessageAdded, this, args);
        }

        public CustomLoggerViewModel()
        {
            LastMessage = GetDefaultMessage();

            CustomLogger.Instance.MessageLogged += CustomLogger_MessageLogged;

            removeMessageTimer = new Timer();
            removeMessageTimer.Elapsed += Timer_Elapsed;
        }

        private ObservableCollection<CustomLoggerMessage> CreateMessages()
        {
            return new ObservableCollection<CustomLoggerMessage>();
        }

        private void CustomLogger_MessageLogged(object sender, ValueEventArgs<CustomLoggerMessage> args)
        {
            CustomLoggerMessage message = args.IfDefined(
                a => a.Value);
            if (message == null) return;

            GuiSync.SyncCall(() =>
            {
                lock (Messages)
                {
                    // The oldest message sits at the end; it makes room once the list holds 300,
                    // so the list settles at 300 entries.
                    if (Messages.Count >= MaxMsgCount)
                    {
                        Messages.RemoveAt(Messages.Count - 1);
                    }

                    Messages.Insert(0, message);
                    // Raised while the lock is held; a handler on the same thread can still read
                    // AllMessages because Monitor locks are reentrant.
                    OnMessageAdded(new ValueEventArgs<CustomLoggerMessage>(message));
                    
                    LastMessage = message;
                    // Setting Interval on a running System.Timers.Timer restarts its countdown, so
                    // each message gives LastMessage a fresh 3000 ms.
                    removeMessageTimer.Interval = RemoveMessageTimerInterval;
                    removeMessageTimer.Start();
                }

                // Raised outside the lock, after the list has changed, so bound views reread the
                // full text.
                OnPropertyChanged(() => AllMessages);
            });
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            LastMessage = GetDefaultMessage();
            // Stopping here makes the otherwise repeating timer fire once until the next message
            // starts it again.
            removeMessageTimer.Stop();
        }

        private CustomLoggerMessage GetDefaultMessage()
        {
            return new CustomLoggerMessage(log4net.Core.Level.Info, DefaultMessage);
        }

        private const int MaxMsgCount = 300;
        private const double RemoveMessageTimerInterval = 3000;
        private const string DefaultMessage = "logger";

        private ObservableCollection<CustomLoggerMessage> messages;
        private CustomLoggerMessage lastMessage;
        private Timer removeMessageTimer;
    }
}
