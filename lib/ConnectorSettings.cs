/*
 * Holds the connector's settings in memory and moves them to and from a JSON file: the constructor
 * and Reset set defaults, LoadOrReset reads the file over them, and Save writes them back. Only
 * members marked JsonProperty go into the file, so FilePath is never saved.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace TelteRo
{
    /// <summary>
    /// The connector's settings, kept as JSON in a file under the user's application data.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ConnectorSettings
    {
        public const string DefaultPlatformAddress = "https://platform.example";

        public static readonly string DefaultFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TelteRo", "ConnectorSettings.json");

        public ConnectorSettings(string filePath)
        {
            this.FilePath = filePath;
            this.Reset();
        }

        /// <summary>
        /// Built with defaults only; the file is read only when LoadOrReset is called.
        /// </summary>
        public static ConnectorSettings Instance { get; } = new ConnectorSettings(DefaultFilePath);

        public string FilePath { get; }

        [JsonProperty]
        public string ConnectorToken { get; set; }

        [JsonProperty]
        public string PlatformAddress { get; set; }

        [JsonProperty]
        public int PortNumber { get; set; }

        [JsonProperty]
        public string FiasBindAddress { get; set; }

        [JsonProperty]
        public bool FiasProtocolUsed { get; set; }

        [JsonProperty]
        public bool FiasClientModeEnabled { get; set; }

        /// <summary>
        /// Loads the file; a missing or unreadable file leaves the defaults.
        /// </summary>
        public void LoadOrReset()
        {
            this.Reset();

            try
            {
                if (File.Exists(this.FilePath))
                {
                    // PopulateObject sets only the properties present in the JSON, so a file
                    // missing a key keeps that key's default from the Reset above.
                    JsonConvert.PopulateObject(File.ReadAllText(this.FilePath), this);
                }
            }
            catch (Exception)
            {
                // Reset again because a failure part-way through may already have set some
                // properties from the file.
                this.Reset();
            }
        }

        public void Save()
        {
            // Creates the settings folder on first save; write errors are not caught and reach the
            // caller.
            Directory.CreateDirectory(Path.GetDirectoryName(this.FilePath));
            File.WriteAllText(this.FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        private void Reset()
        {
            this.ConnectorToken = string.Empty;
            this.PlatformAddress = DefaultPlatformAddress;
            this.PortNumber = 5010;
            this.FiasBindAddress = string.Empty;
            this.FiasProtocolUsed = false;
            this.FiasClientModeEnabled = false;
        }
    }
}
