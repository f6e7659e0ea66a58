using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

using TelteRo.Modularity.Commands;

namespace TelteRo.CommandList.Converters
{
	/// <summary>
	/// Converts value of device command state enum into device command state visual.
	/// </summary>
	public class DeviceCommandStateToVisualConverter : IValueConverter
	{
		#region IValueConverter Members

		/// <summary>
		/// Converts a value.
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value.
		/// If the method returns null, the valid null value is used.
		/// A return value of <see cref="T:System.Windows.DependencyProperty"/>.UnsetValue indicates that the converter 
		/// did not produce a value, and that the binding will use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue"/> 
		/// if it is available, or else will use the default value.
		/// A return value of <see cref="T:System.Windows.Data.Binding"/>.DoNothing indicates that the binding does not 
		/// transfer the value or use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue"/> or the default value.
		/// </returns>
		public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			PluginCommandState state;
			// Anything that is not a command state, such as null, is shown as New. New has no case
			// of its own, so it gets the question icon.
			if (value is PluginCommandState)
			{
				state = (PluginCommandState)value;
			}
			else
			{
				state = PluginCommandState.New;
			}

			FrameworkElement result = null;
			Path path = null;

			// Get the current application
			var application = Application.Current;

			// dependending on device command state, the appropriate image will be shown
			switch (state)
			{
				// the task is pending
				case PluginCommandState.Scheduled:
					// FindResource throws when the key is missing. The as-cast yields null if the
					// resource is not a Path, and then nothing is shown. The resource must be
					// declared non-shared: a visual can have only one parent, and Fill and size
					// are set on the instance returned.
					path = application.FindResource("receive_square_icon") as Path;
					if (path != null)
					{
						path.Fill = CalmezoPalette.GreenBrush;
						path.Width = 20;
						path.Height = 20;
						result = path;
					}
					break;

				// the task is infinite
				case PluginCommandState.DoNotWait:
					path = application.FindResource("infinity_square_icon") as Path;
					if (path != null)
					{
						path.Fill = CalmezoPalette.GreenBrush;
						path.Width = 20;
						path.Height = 20;
						result = path;
					}
					break;

				// the task is being processed
				case PluginCommandState.Processing:
					// A new bar is created on each call. It is indeterminate because the state
					// carries no progress amount.
					result = new ProgressBar
					{
						IsIndeterminate = true,
						Width = 20,
						Height = 20
					};
					break;

				// the task is done
				case PluginCommandState.Done:
					path = application.FindResource("check_square_icon") as Path;
					if (path != null)
					{
						path.Fill = CalmezoPalette.BlueBrush;
						path.Width = 20;
						path.Height = 20;
						result = path;
					}
					break;

				// the task was canceled
				case PluginCommandState.Canceled:
					path = application.FindResource("cancel_square_icon") as Path;
					if (path != null)
					{
						path.Fill = CalmezoPalette.GrayBrush;
						path.Width = 20;
						path.Height = 20;
						result = path;
					}
					break;

				// the task has failed
				case PluginCommandState.Failed:
					path = application.FindResource("error_square_icon") as Path;
					if (path != null)
					{
						path.Fill = CalmezoPalette.OrangeBrush;
						path.Width = 20;
						path.Height = 20;
						result = path;
					}
					break;

				default:
					path = application.FindResource("question_square_icon") as Path;
					if (path != null)
					{
						path.Fill = CalmezoPalette.GrayBrush;
						path.Width = 20;
						path.Height = 20;
						result = path;
					}
					break;
			}

			// Null when the icon resource is not a Path, and the binding then shows no visual.
			return result;
		}

		/// <summary>
		/// Converts a value.
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value.
		/// If the method returns null, the valid null value is used.
		/// A return value of <see cref="T:System.Windows.DependencyProperty"/>.UnsetValue indicates that the converter 
		/// did not produce a value, and that the binding will use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue"/> 
		/// if it is available, or else will use the default value.
		/// A return value of <see cref="T:System.Windows.Data.Binding"/>.DoNothing indicates that the binding 
		/// does not transfer the value or use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue"/> 
		/// or the default value.
		/// </returns>
		public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			// One-way only. The state is never set from the view.
			throw new NotSupportedException();
		}

		#endregion
	}
}
