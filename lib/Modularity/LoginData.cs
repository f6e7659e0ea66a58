namespace TelteRo.Modularity
{
    /// <summary>
    /// What the platform answers to a successful login.
    /// </summary>
    public class LoginData
    {
        public string ConnectorName { get; set; }
    }
}
