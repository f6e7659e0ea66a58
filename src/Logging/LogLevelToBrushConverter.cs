/*
 * Binding converter that colours log text by level: error-class levels and Alert become red, Warn
 * dark orange, and everything else, including Info, Debug or a null level, black.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

using log4net.Core;

namespace TelteRo.Logging
{
    public class LogLevelToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value casts to a null Level and stays black; a value of another type throws
            // InvalidCastException.
            Level messageLevel = (Level)value;
            SolidColorBrush textColor = Brushes.Black;

            if (messageLevel != null)
            {
                bool isMessageError = (messageLevel == Level.Error
                                   || messageLevel == Level.Critical
                                   || messageLevel == Level.Fatal
                                   || messageLevel == Level.Emergency);
                bool isMessageCritical = messageLevel == Level.Alert;

                if (isMessageError || isMessageCritical) {
                    textColor = Brushes.Red;
                }
                else if (messageLevel == Level.Warn) {
                    textColor = Brushes.DarkOrange;
                }
            }

            return textColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: bindings must not write a brush back.
            throw new NotSupportedException();
        }
    }
}
