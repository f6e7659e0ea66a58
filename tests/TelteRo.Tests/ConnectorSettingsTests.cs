/*
 * Tests that ConnectorSettings survives a Save and LoadOrReset round trip through its JSON file,
 * and that LoadOrReset replaces values with defaults when the file is missing or cannot be parsed.
 */
using System.IO;
using Xunit;

namespace TelteRo.Tests
{
    public class ConnectorSettingsTests
    {
        /// <summary>
        /// A new random folder for each test instance keeps tests from sharing a file; the folder
        /// does not exist yet, so the first test's Save must create it.
        /// </summary>
        private readonly string filePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "ConnectorSettings.json");

        [Fact]
        public void SavedSettingsLoadAgain()
        {
            var saved = new ConnectorSettings(this.filePath)
            {
                ConnectorToken = "token-1",
                PlatformAddress = "http://127.0.0.1:5123",
                PortNumber = 6001,
                FiasBindAddress = "localhost",
                FiasProtocolUsed = true,
                FiasClientModeEnabled = true,
            };
            saved.Save();

            // A fresh instance, so every asserted value can only have come from the file.
            var loaded = new ConnectorSettings(this.filePath);
            loaded.LoadOrReset();

            Assert.Equal("token-1", loaded.ConnectorToken);
            Assert.Equal("http://127.0.0.1:5123", loaded.PlatformAddress);
            Assert.Equal(6001, loaded.PortNumber);
            Assert.Equal("localhost", loaded.FiasBindAddress);
            Assert.True(loaded.FiasProtocolUsed);
            Assert.True(loaded.FiasClientModeEnabled);
        }

        [Fact]
        public void MissingOrCorruptFileResetsToDefaults()
        {
            // Non-default values beforehand show that LoadOrReset overwrites them when no file
            // exists.
            var settings = new ConnectorSettings(this.filePath) { ConnectorToken = "old", PlatformAddress = "http://old" };
            settings.LoadOrReset();
            Assert.Equal(string.Empty, settings.ConnectorToken);
            Assert.Equal(ConnectorSettings.DefaultPlatformAddress, settings.PlatformAddress);

            // Needed because the random folder does not exist until something creates it.
            Directory.CreateDirectory(Path.GetDirectoryName(this.filePath));
            // Truncated JSON with an unterminated string, so parsing fails.
            File.WriteAllText(this.filePath, "{ \"ConnectorToken\": \"half");
            // Set to "old" again so the next assert proves this second reset and not the first
            // one.
            settings.ConnectorToken = "old";
            settings.LoadOrReset();
            Assert.Equal(string.Empty, settings.ConnectorToken);
            Assert.NotEmpty(settings.PlatformAddress);
        }
    }
}
