/*
 * Code-behind for the DeviceCommandView user control, whose constructor only loads the content
 * defined in its XAML.
 */
namespace TelteRo.CommandList
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DeviceCommandView.xaml
    /// </summary>
    public partial class DeviceCommandView : UserControl
    {
        public DeviceCommandView()
        {
            InitializeComponent();
        }
    }
}
