/*
 * Bindable state for the connector settings dialog. Each setter stores its value and raises change
 * notification through ViewModelBase's SetPropertyField. RefreshInterval and ValidRefreshInterval
 * share one field: the first stores any value, and the second raises values below the minimum
 * before storing.
 */
#region

using System;

#endregion

#region

using System.Linq.Expressions;
using System.Net.Sockets;
using TelteRo.MVVM;

#endregion

namespace TelteRo.Settings
{
    public class ConnectorSettingsViewModel : TelteRo.MVVM.ViewModelBase
    {
        /// <summary>
        /// Floor used by ValidRefreshInterval; stored values below it are raised to it.
        /// </summary>
        public const double MinRefreshInterval = 5.0;
        private string connectorToken;
        private string ipAddress;
        private string serverURL;
        private int portNumber;
        private string fiasBindAddress;
        private double refreshInterval;
        private bool fiasProtocolEnabled;
        private bool fiasClientModeEnabled;

        public string ConnectorToken
        {
            get
            {
                return connectorToken;
            }

            set
            {
                SetPropertyField(ref connectorToken, value, "ConnectorToken");
            }
        }

        public string IpAddress
        {
            get
            {
                return ipAddress;
            }

            set
            {
                SetPropertyField(ref ipAddress, value, "IpAddress");
            }
        }

        public bool FiasProtocolEnabled
        {
            get
            {
                return this.fiasProtocolEnabled;
            }

            set
            {
                this.SetPropertyField(ref this.fiasProtocolEnabled, value, "FiasProtocolEnabled");
            }
        }

        public bool FiasClientModeEnabled
        {
            get
            {
                return this.fiasClientModeEnabled;
            }

            set
            {
                this.SetPropertyField(ref this.fiasClientModeEnabled, value, "FiasClientModeEnabled");
            }
        }

        public string FiasBindAddress
        {
            get
            {
                return this.fiasBindAddress;
            }

            set
            {
                this.SetPropertyField(ref this.fiasBindAddress, value, "FiasBindAddress");
            }
        }

        public int PortNumber
        {
            get
            {
                return portNumber;
            }

            set
            {
                SetPropertyField(ref portNumber, value, "PortNumber");
            }
        }

        public string ServerURL
        {
            get
            {
                return serverURL;
            }

            set
            {
                SetPropertyField(ref serverURL, value, "ServerURL");
            }
        }

        #region Obsolete settings
        public double RefreshInterval
        {
            get
            {
                return refreshInterval;
            }

            set
            {
                SetPropertyField(ref refreshInterval, value, "RefreshInterval");
                // Both properties read refreshInterval, so a change here must also notify bindings
                // on ValidRefreshInterval.
                OnPropertyChanged(() => this.ValidRefreshInterval);
            }
        }

        public double ValidRefreshInterval
        {
            get
            {
                return this.refreshInterval;
            }

            // The value is clamped and then routed through RefreshInterval so both notifications
            // fire. Setting 2 stores 5.0, while setting 7 stores 7. Setting RefreshInterval
            // directly to 2 stores 2 unclamped.
            set
            {
                double validValue = value;
                if (validValue < MinRefreshInterval)
                {
                    validValue = MinRefreshInterval;
                }
                this.RefreshInterval = validValue;
            }
        }
        #endregion
    }
}
