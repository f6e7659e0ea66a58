/*
 * Code-behind for the commands grid view, which loads its XAML and swallows mouse double clicks.
 */
namespace TelteRo.CommandsGrid
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CommandsGridView.xaml
    /// </summary>
    public partial class CommandsGridView : UserControl
    {
        public CommandsGridView()
        {
            InitializeComponent();

            // Passing true runs the handler even for double clicks already marked handled.
            this.AddHandler(Control.PreviewMouseDoubleClickEvent, new RoutedEventHandler(Thumb_PreviewMouseDoubleClick), true);
        }

        private void Thumb_PreviewMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }
    }
}
