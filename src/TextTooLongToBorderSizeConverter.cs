/*
 * Turns a boolean into a border thickness for the layout control: true gives 2 and false gives 0,
 * and converting back always throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TeltaTro.MelsaNex.Controls.Layout
{
    // Used by layout control to convert a boolean to a attached property TextTooLongBorderSize
    [ValueConversion(typeof(bool), typeof(int))]
    public class TextTooLongToBorderSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-boolean value makes this cast throw instead of giving a zero border.
            return (bool)value ? 2 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Convert Back from border size to text is too long not supported.");
        }
    }
}
