/*
 * Value converter for WPF bindings that unwraps a SerializableTimeSpan into a plain TimeSpan for
 * the view, and wraps an edited TimeSpan back into a new SerializableTimeSpan.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Connect.Tools.Serialization;

namespace Connect.Builder.Model
{
    [ValueConversion(typeof (SerializableTimeSpan), typeof (TimeSpan))]
    public class SerializeTimeSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws when the bound value is null or is not a SerializableTimeSpan.
            return ((SerializableTimeSpan)value).Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new SerializableTimeSpan((TimeSpan) value);
        }
    }
}
