/*
 * Code-behind for the CommandStateView user control, whose constructor only loads the content
 * defined in its XAML.
 */
namespace TelteRo.CommandList
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CommandStateView.xaml
    /// </summary>
    public partial class CommandStateView : UserControl
    {
        public CommandStateView()
        {
            InitializeComponent();
        }
    }
}
