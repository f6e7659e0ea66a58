/*
 * Shows a window modally, owned by and centered over the given window, and returns its dialog
 * result.
 */
using System.Windows;

namespace TelteRo
{
    public static class WindowExtensions
    {
	    public static bool? ShowDialog(this Window self, Window owner)
	    {
		    self.Owner = owner;
		    self.WindowStartupLocation = WindowStartupLocation.CenterOwner;

		    return self.ShowDialog();
	    }
    }
}
