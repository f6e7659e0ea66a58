/*
 * Code-behind that shows the view model's AllMessages in txtMessages: the text is refetched on
 * Loaded and on DataContext changes, and the MessageAdded subscription moves from the old view
 * model to the new one. Each added message rebuilds the whole text and, because the new line is
 * prepended, shifts any selection forward so it stays on the same characters. Designer instances
 * skip all of this.
 */
using System.Windows.Controls;

namespace TelteRo.Logging
{
    public partial class CustomLoggerWindow : WindowEx
    {
        public CustomLoggerWindow()
        {
            InitializeComponent();

            Loaded += CustomLoggerWindow_Loaded;
            DataContextChanged += CustomLoggerWindow_DataContextChanged;
        }

        private void CustomLoggerWindow_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            if (this.IsInDesignMode()) return;
            
            RefetchMessages();
            
            (args.OldValue as CustomLoggerViewModel).IfDefined((v) => UnhookViewModel(v));
            (args.NewValue as CustomLoggerViewModel).IfDefined((v) => HookViewModel(v));
        }

        private void HookViewModel(CustomLoggerViewModel viewModel)
        {
            viewModel.MessageAdded += ViewModel_MessageAdded;
        }

        private void UnhookViewModel(CustomLoggerViewModel viewModel)
        {
            viewModel.MessageAdded -= ViewModel_MessageAdded;
        }

        private void ViewModel_MessageAdded(object sender, ValueEventArgs<CustomLoggerMessage> args)
        {
            CustomLoggerMessage message = args.IfDefined(
                a => a.Value);
            string newMessage = message.IfDefined(
                m => m.Message);
            // An empty or whitespace message causes no refresh; its line appears in the text with
            // the next refresh.
            if (newMessage.IsEmptyOrWhitespace()) return;

            string allMessages = (DataContext as CustomLoggerViewModel).IfDefined(
                m => m.AllMessages);

            GuiSync.SyncCall(() =>
                {
                    int selectionLength = txtMessages.SelectionLength;

                    int selectionStart = txtMessages.SelectionStart;
                    txtMessages.Text = allMessages;

                    // With no selection only the text is replaced; a bare caret position is not
                    // restored.
                    if (selectionLength < 1) return;

                    // Example: selection start 10, length 5, new message "abc" and a two-character
                    // newline move the start to 15.
                    int selectionShift = newMessage.Length + System.Environment.NewLine.Length;
                    txtMessages.SelectionStart = selectionStart + selectionShift;
                    txtMessages.SelectionLength = selectionLength;
                });
        }

        private void CustomLoggerWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.IsInDesignMode()) return;
            RefetchMessages();
        }

        private void RefetchMessages()
        {
            txtMessages.Text = (DataContext as CustomLoggerViewModel).IfDefined(
                m => m.AllMessages);
        }
    }
}
