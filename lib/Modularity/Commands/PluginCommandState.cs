namespace TelteRo.Modularity.Commands
{
    /// <summary>
    /// The states of a plug-in command. The command list uses New to Failed; the commands grid
    /// uses Pending, Erased, Error and Cancelled as well.
    /// </summary>
    public enum PluginCommandState
    {
        New,
        Scheduled,
        DoNotWait,
        Processing,
        Done,
        Canceled,
        Failed,
        Pending,
        Erased,
        Error,
        Cancelled,
    }
}
