namespace TelteRo
{
    public static class GlobalConstants
    {
        /// <summary>
        /// Platform addresses whose errors are reported as coming from a testing environment.
        /// </summary>
        public static readonly string[] TestingEnvironments =
        {
            "https://test.platform.example",
            "https://staging.platform.example",
        };
    }
}
