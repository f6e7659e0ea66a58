namespace Calmezo
{
    /// <summary>
    /// A log message with a key that groups its error reports; renders as its message.
    /// </summary>
    public class LogMessage
    {
        private readonly string message;

        public LogMessage(string key, string message)
        {
            this.Key = key;
            this.message = message;
        }

        public string Key { get; }

        public override string ToString()
        {
            return this.message;
        }
    }
}
