/*
 * Code-behind for the CommandListView user control; its constructor only loads the content defined
 * in XAML.
 */
namespace TelteRo.CommandList
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CommandListView.xaml
    /// </summary>
    public partial class CommandListView : UserControl
    {
        public CommandListView()
        {
            InitializeComponent();
        }
    }
}
