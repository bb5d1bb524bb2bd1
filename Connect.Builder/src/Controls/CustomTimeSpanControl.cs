/*
 * A time-span spinner that always reads and writes its text with en-US formatting, treats empty
 * text as no value, and steps a present value by one second per spin.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace Connect.Builder.Controls
{
    public class CustomTimeSpanControl : TimeSpanUpDown
    {
        protected override TimeSpan? ConvertTextToValue(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            // TimeSpan.Parse throws on malformed text instead of returning null, so only empty
            // text maps to no value.
            return TimeSpan.Parse(text, new CultureInfo("en-US"));
        }

        protected override string ConvertValueToText()
        {
            if (Value == null)
                return string.Empty;
            // The "G" format always writes days and seven fraction digits, e.g. one hour two
            // minutes three seconds becomes 0:01:02:03.0000000, which Parse reads back.
            return Value.Value.ToString("G", new CultureInfo("en-US"));
        }

        protected override void OnIncrement()
        {
            // Spinning does nothing while Value is null, so a cleared control stays cleared.
            if (Value != null)
                Value = Value.Value.Add(TimeSpan.FromSeconds(1));
        }

        protected override void OnDecrement()
        {
            if (Value != null)
                Value = Value.Value.Add(TimeSpan.FromSeconds(-1));
        }
    }
}
