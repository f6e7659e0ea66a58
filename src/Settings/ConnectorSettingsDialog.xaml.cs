/*
 * Dialog that edits the shared ConnectorSettings.Instance. On Loaded it copies the stored values
 * into a new ConnectorSettingsViewModel and sets it as the DataContext, so reads through
 * FromViewModel give defaults before that point. Checkbox handlers show or hide the advanced and
 * FIAS panels and the client-mode checkbox. Save writes the view model's values back, persists
 * them, and sets a true dialog result only on success; MainWindow uses that result to reload the
 * broker and log in.
 */
using log4net;
using TelteRo.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace TelteRo.Settings
{
    public partial class ConnectorSettingsDialog : Window
    {
        public ConnectorSettingsDialog()
        {
            this.InitializeComponent();
            this.Loaded += this.ConnectorSettingsDialog_Loaded;
            this.chkAdvancedSettings.HookDependencyPropertyChangedEvent(ToggleButton.IsCheckedProperty, this.ChkAdvancedSettings_IsCheckedChanged);
            this.chkFiasSettings.HookDependencyPropertyChangedEvent(ToggleButton.IsCheckedProperty, this.ChkFiasSettings_IsCheckedChanged);
            this.chkFiasEnabled.HookDependencyPropertyChangedEvent(ToggleButton.IsCheckedProperty, this.CheckBoxFiasEnabledOnChanged);
        }

        #region logging
        public ILog Log
        {
            get
            {
                // The logger is looked up by the runtime type on every access.
                return LogManager.GetLogger(base.GetType());
            }
        }
        #endregion logging

        private void ChkAdvancedSettings_IsCheckedChanged(object sender, EventArgs args)
        {
            this.PanelToogleSwitch(chkAdvancedSettings, this.pnlAdvancedSettings);
        }

        private void ChkFiasSettings_IsCheckedChanged(object sender, EventArgs args)
        {
            this.PanelToogleSwitch(this.chkFiasSettings, this.pnlFiasSettings);
        }

        /// <summary>
        /// An indeterminate (null) IsChecked counts as unchecked. Collapsed removes the panel from
        /// the layout entirely.
        /// </summary>
        private void PanelToogleSwitch(System.Windows.Controls.CheckBox checkBox, System.Windows.Controls.Grid panel)
        {
            if (this.IsInDesignMode())
            {
                return;
            }
            var isChecked = checkBox.IsChecked.GetValueOrDefault();
            panel.Visibility = isChecked.Match(t => Visibility.Visible, f => Visibility.Collapsed);
        }

        /// <summary>
        /// The local IP address is for display only; Save never writes it back. The client-mode
        /// checkbox is set here from the loaded value, because its change handler fires only when
        /// the FIAS checkbox changes.
        /// </summary>
        private void ConnectorSettingsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.IsInDesignMode())
                return;

            var model = new ConnectorSettingsViewModel()
            {
                ConnectorToken = ConnectorSettings.Instance.ConnectorToken,
                IpAddress = this.GetIpAddress(),
                ServerURL = ConnectorSettings.Instance.PlatformAddress,
                PortNumber = ConnectorSettings.Instance.PortNumber,
                FiasBindAddress = ConnectorSettings.Instance.FiasBindAddress,
                FiasProtocolEnabled = ConnectorSettings.Instance.FiasProtocolUsed,
                FiasClientModeEnabled = ConnectorSettings.Instance.FiasClientModeEnabled
            };
            DataContext = model;

            this.UpdateClientCheckBoxVisibility(model.FiasProtocolEnabled);
        }

        /// <summary>
        /// The token and address pass through Trimed; the other values are stored as bound.
        /// DialogResult becomes true only after Save succeeds. On an exception the error is shown
        /// and logged and the result is left unset. The window closes in both cases.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConnectorSettings.Instance.ConnectorToken = this.FromViewModel(x => x.ConnectorToken).Trimed();
                ConnectorSettings.Instance.PlatformAddress = this.FromViewModel(x => x.ServerURL).Trimed();
                ConnectorSettings.Instance.PortNumber = this.FromViewModel(m => m.PortNumber);
                ConnectorSettings.Instance.FiasBindAddress = this.FromViewModel(m => m.FiasBindAddress);
                ConnectorSettings.Instance.FiasProtocolUsed = this.FromViewModel(m => m.FiasProtocolEnabled);
                ConnectorSettings.Instance.FiasClientModeEnabled = this.FromViewModel(m => m.FiasClientModeEnabled);
                ConnectorSettings.Instance.Save();
                this.DialogResult = true;
                this.Log.LogInfo("[Connector settings] Settings saved.", this.SerializeSettings(ConnectorSettings.Instance));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Application is not able to save configuration.\r\nReason: " + ex.Message,
                                "Connector settings error (" + ex.Message + ")",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                this.Log.LogError(ex, "[Connector settings] Settings cannot be saved.", this.SerializeSettings(ConnectorSettings.Instance));
            }
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Returns default(T) when the data context is not the view model, for example before
        /// Loaded has run.
        /// </summary>
        private T FromViewModel<T>(Func<ConnectorSettingsViewModel, T> func)
        {
            var viewModel = this.DataContext as ConnectorSettingsViewModel;
            if (viewModel == null)
            {
                return default(T);
            }

            return func(viewModel);
        }

        /// <summary>
        /// Takes the first IPv4 entry among the host's DNS addresses. FirstOrDefault gives null
        /// when the host has none.
        /// </summary>
        private string GetIpAddress()
        {
            var addressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
            var address = addressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return address.IfDefined(ip => ip.ToString());
        }

        /// <summary>
        /// The log object carries the address, the FIAS flag, the port and the current IP. It
        /// leaves out the token and the bind address.
        /// </summary>
        private object SerializeSettings(ConnectorSettings settings)
        {
            var ip = this.GetIpAddress();
            return new
            {
                Settings = new
                {
                    PlatformAddress = settings.PlatformAddress,
                    FiasProtocolUsed = settings.FiasProtocolUsed,
                    PortNumber = settings.PortNumber,
                    IP = ip
                }
            };
        }

        private void CheckBoxFiasEnabledOnChanged(object sender, EventArgs e)
        {
            // The pattern match ignores senders that are not toggle buttons.
            if (sender is ToggleButton toggleButton)
            {
                UpdateClientCheckBoxVisibility(toggleButton.IsChecked.GetValueOrDefault());
            }
        }

        private void UpdateClientCheckBoxVisibility(bool isChecked)
        {
            // Hidden keeps the checkbox's layout space, unlike the Collapsed used for the panels.
            chkFiasClientModeEnabled.Visibility = isChecked.Match(t => Visibility.Visible, f => Visibility.Hidden);
        }
    }
}
