namespace TelteRo.Modularity
{
    // PLACEHOLDER (issue 4)
    public class LoginData
    {
        public string ConnectorName { get; set; }
    }
}
