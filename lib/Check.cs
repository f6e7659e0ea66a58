using System;

namespace TelteRo
{
    /// <summary>
    /// Argument and null checks that work the same for reference, nullable and plain value types.
    /// </summary>
    public static class Check
    {
        public static void ThrowIfArgIsNull<T>(T value, string name)
        {
            if (IsNull(value))
            {
                throw new ArgumentNullException(name);
            }
        }

        public static bool IsNull<T>(T value)
        {
            return value == null;
        }

        public static bool IsNotNull<T>(T value)
        {
            return value != null;
        }
    }
}
