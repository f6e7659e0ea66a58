/*
 * Event-argument types carrying one value, an old and a new value, the same pair with a settable
 * Cancel flag, or an exception. Each value is fixed in the constructor; only Cancel can change,
 * and it starts false.
 */
using System;

namespace TelteRo
{
    public class ValueEventArgs<T> : EventArgs
    {
        public ValueEventArgs(T value)
        {
            this.Value = value;
        }

        public T Value { get; }
    }

    public class ValueChangeEventArgs<T> : EventArgs
    {
        public ValueChangeEventArgs(T oldValue, T newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }

    public class CancelableValueChangeEventArgs<T> : ValueChangeEventArgs<T>
    {
        public CancelableValueChangeEventArgs(T oldValue, T newValue)
            : base(oldValue, newValue)
        {
        }

        public bool Cancel { get; set; }
    }

    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; }
    }
}
