/*
 * Extends a window so it can come back from minimized to the state recorded in
 * LastRestoredWindowState, optionally activating it afterwards.
 */
using System.Windows;
using System.Windows.Interop;

namespace TelteRo
{
	public class WindowEx : Window
	{
		private WindowState lastRestoredWindowState;

		public WindowEx() => this.lastRestoredWindowState = this.WindowState;

		public WindowState LastRestoredWindowState
		{
			get => this.lastRestoredWindowState;
			private set => this.lastRestoredWindowState = value;
		}

		/// <summary>
		/// This returns false and changes nothing unless the window is minimized. For example, a
		/// window created minimized restores to Normal.
		/// </summary>
		public bool RestoreIfRequired()
		{
			if (this.WindowState != WindowState.Minimized)
				return false;

			// When last restored window state is minimized, it will set to normal.
			var lastWindowState = this.LastRestoredWindowState;
			if (lastWindowState == WindowState.Minimized)
				lastWindowState = WindowState.Normal;

			this.WindowState = lastWindowState;

			return true;
		}

		public bool RestoreIfRequiredAndActivate()
		{
			this.RestoreIfRequired();
			// Activation runs whether or not a restore happened, and the result comes from
			// Activate.
			return this.Activate();
		}
	}
}
