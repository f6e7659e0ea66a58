/*
 * Reports whether a dependency object is hosted by a XAML designer, and the inverse for run-time
 * checks.
 */
using System.ComponentModel;
using System.Windows;

namespace TelteRo
{
	public static class DependencyObjectExtensions
	{
		public static bool IsInDesignMode(this DependencyObject self) => self.IfDefined(o => DesignerProperties.GetIsInDesignMode(o));

		public static bool IsInRuntimeMode(this DependencyObject self) => !self.IsInDesignMode();
	}
}
