/*
 * Window that handles the standard SystemCommands for close, maximize, minimize and restore by
 * applying them to itself, with their availability following ResizeMode.
 */
using System.Windows;
using System.Windows.Input;

namespace TelteRo.Metro
{
    public class MetroWindow : Window
    {
        public MetroWindow()
        {
            // Close has no CanExecute handler, so WPF treats it as always available here.
            CommandBindings.Add(new CommandBinding(
                SystemCommands.CloseWindowCommand,
                this.OnCloseWindow));

            CommandBindings.Add(new CommandBinding(
                SystemCommands.MaximizeWindowCommand,
                this.OnMaximizeWindow,
                this.OnCanResizeWindow));

            CommandBindings.Add(new CommandBinding(
                SystemCommands.MinimizeWindowCommand,
                this.OnMinimizeWindow,
                this.OnCanMinimizeWindow));

            CommandBindings.Add(new CommandBinding(
                SystemCommands.RestoreWindowCommand,
                this.OnRestoreWindow,
                this.OnCanResizeWindow));
        }

        private void OnCanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Maximize and restore need a resizable window; with CanMinimize or NoResize they are
            // disabled.
            e.CanExecute = ResizeMode == ResizeMode.CanResize ||
                ResizeMode == ResizeMode.CanResizeWithGrip;
        }

        private void OnCanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            // Minimize is allowed for every mode except NoResize, so CanMinimize enables it while
            // maximize stays off.
            e.CanExecute = ResizeMode != ResizeMode.NoResize;
        }

        private void OnCloseWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void OnMaximizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void OnMinimizeWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void OnRestoreWindow(object target, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }
    }
}
