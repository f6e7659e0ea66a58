using System;

namespace TelteRo
{
    /// <summary>
    /// Raises an event through a copy of its delegate; an event without handlers is skipped.
    /// </summary>
    public static class EventHandlerExtensions
    {
        public static void Raise(this EventHandler handler, object sender, EventArgs args)
        {
            handler?.Invoke(sender, args);
        }

        public static void Raise<T>(this EventHandler<T> handler, object sender, T args)
        {
            handler?.Invoke(sender, args);
        }
    }
}
