/*
 * Converter that shows a SerializableTimeSpan as text and turns edited text back into a new
 * SerializableTimeSpan through TimeSpan.Parse.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Connect.Tools.Serialization;

namespace Connect.Builder.ViewModels
{
    [ValueConversion(typeof (SerializableTimeSpan), typeof (string))]
    public class DebuggingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return ((SerializableTimeSpan) value).ToString();
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Text that TimeSpan.Parse rejects, such as "abc", throws instead of leaving the
            // source value unchanged.
            return new SerializableTimeSpan(TimeSpan.Parse(value.ToString()));
        }
    }
}
