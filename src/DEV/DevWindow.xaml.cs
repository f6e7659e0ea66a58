/*
 * Provides a developer window whose buttons exercise the running application: reconfiguring the
 * connector token, writing test warnings, errors and exceptions to the application log, pinging
 * the broker's websocket, and opening a grid of plugin commands. Every handler reaches shared
 * state through App.CurrentApp, using its Broker and Log.
 */
namespace TelteRo.DEV
{
    using System.Windows;
    using log4net;
    using Calmezo;
    using TelteRo;
    using TelteRo.CommandsGrid;
    using TelteRo.Settings;

    /// <summary>
    /// Interaction logic for DevWindow.xaml
    /// </summary>
    public partial class DevWindow : Window
    {
        public DevWindow()
        {
            InitializeComponent();
        }

        private void ConnectorToken_Click(object sender, RoutedEventArgs e)
        {
            var dlgNewToken = new ConnectorTokenConfigurationDialog();
            // ShowDialog returns a nullable bool, so comparing with true skips both a cancelled
            // dialog (false) and a null result; only then are settings reloaded and, after that, a
            // login attempted.
            if (dlgNewToken.ShowDialog() == true)
            {
                App.CurrentApp.Broker.ReloadSettings();
                App.CurrentApp.Broker.Login();
            }
        }

        private void LogTestWarn_Click(object sender, RoutedEventArgs e)
        {
            App.CurrentApp.Log.LogWarning("asd");
            App.CurrentApp.Log.LogWarning("asdasdasd");
            App.CurrentApp.Log.LogWarning("asasdasdasdasdd");
            App.CurrentApp.Log.LogWarning("asd");
            App.CurrentApp.Log.LogWarning("asdasdasd");
            App.CurrentApp.Log.LogWarning("asasdasdasdasdd");

            // After the plain warnings, one exception is passed through its Warning extension and
            // logged with the Exception method.
            App.CurrentApp.Log.Exception(new System.ApplicationException("My sample warning exception.").Warning());
        }

        private void LogTestErr_Click(object sender, RoutedEventArgs e)
        {
            App.CurrentApp.Log.Error("asd");
            App.CurrentApp.Log.Error("asdasd");
            App.CurrentApp.Log.Error("asdasdasd");

            // These repeat the message texts of the plain errors above, but each is wrapped in a
            // LogMessage carrying one shared identifier string.
            App.CurrentApp.Log.Error(new LogMessage("{DA2B2C69-7BBC-47BE-A083-426037863B23}", "asd"));
            App.CurrentApp.Log.Error(new LogMessage("{DA2B2C69-7BBC-47BE-A083-426037863B23}", "asdasd"));
            App.CurrentApp.Log.Error(new LogMessage("{DA2B2C69-7BBC-47BE-A083-426037863B23}", "asdasdasd"));
        }

        private void LogTestEx_Click(object sender, RoutedEventArgs e)
        {
            //Exceptions with different messages but the same fingerPrint
            var ex1 = new System.Exception("asd").Fingerprint("{4AAC44D5-733A-4568-8965-E4646FFC45B5}");
            App.CurrentApp.Log.Error(ex1.Message, ex1);
            var ex2 = new System.Exception("asdasd").Fingerprint("{4AAC44D5-733A-4568-8965-E4646FFC45B5}");
            App.CurrentApp.Log.Error(ex2.Message, ex2);
            var ex3 = new System.Exception("asdasdasd").Fingerprint("{4AAC44D5-733A-4568-8965-E4646FFC45B5}");
            App.CurrentApp.Log.Error(ex3.Message, ex3);

            // The same three messages without a fingerprint give the contrasting case to the
            // fingerprinted exceptions above.
            var ex4 = new System.Exception("asd");
            App.CurrentApp.Log.Error(ex4.Message, ex4);
            var ex5 = new System.Exception("asdasd");
            App.CurrentApp.Log.Error(ex5.Message, ex5);
            var ex6 = new System.Exception("asdasdasd");
            App.CurrentApp.Log.Error(ex6.Message, ex6);
        }

        private void PingWebsocket_Click(object sender, RoutedEventArgs e)
        {
            System.Exception ex;
            // PingWebsocket's signature requires the out argument.
            App.CurrentApp.Broker.PingWebsocket(out ex);
        }

        private void ShowCommandsGrid_Click(object sender, RoutedEventArgs e)
        {
            var plugins = App.CurrentApp.Broker.Plugins;

            var commandList = new CommandListViewModel(plugins);
            // The grid's bindings resolve against the view model set as its DataContext.
            var commandsGrid = new CommandsGridView() { DataContext = commandList };
            Window commandListWindow = new Window()
            {
                Content = commandsGrid,
            };
            // Show opens the window modelessly, so this developer window stays usable while the
            // grid is open.
            commandListWindow.Show();
        }
    }
}
