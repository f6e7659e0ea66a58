/*
 * Small dialog that edits only the connector token. It loads the stored token on Loaded. Save
 * writes the text untrimmed, persists it, and returns true; cancel returns false.
 */
using System.Windows;

using TelteRo.MVVM;

namespace TelteRo.Settings
{
    /// <summary>
    /// Interakční logika pro ConnectorTokenConfigurationDialog.xaml
    /// </summary>
    public partial class ConnectorTokenConfigurationDialog : Window
    {
        public ConnectorTokenConfigurationDialog()
        {
            InitializeComponent();
            this.Loaded += this.ConnectorTokenConfigurationDialog_Loaded;
        }

        private void ConnectorTokenConfigurationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.txt_Token.Text = ConnectorSettings.Instance.ConnectorToken;
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Btn_Save_Click(object sender, RoutedEventArgs e)
        {
            ConnectorSettings.Instance.ConnectorToken = this.txt_Token.Text;
            ConnectorSettings.Instance.Save();

            this.DialogResult = true;
            this.Close();
        }
    }
}
