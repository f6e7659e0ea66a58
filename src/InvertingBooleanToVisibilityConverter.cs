/*
 * Maps a boolean to visibility in reverse for one-way bindings: true gives Collapsed and false
 * gives Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TelteRo
{
	public class InvertingBooleanToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null or non-boolean value throws here on the unboxing cast.
			var isOn = (bool)value;

			return isOn ? Visibility.Collapsed : Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
	}
}
