namespace TeltaTro.MelsaNex.Controls.Layout
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// The converter for layout pages
    /// </summary>
    public class LayoutPageNumberConverter : IMultiValueConverter
    {
        /// <summary>
        /// The convert method that convert the given list.
        /// </summary>
        /// <param name="values">List of values to convert</param>
        /// <param name="targetType">The Type to convert to</param>
        /// <param name="parameter">Extra parameter to use during the convesion process (not used)</param>
        /// <param name="culture">The culture to convert to</param>
        /// <returns>Return the converted object</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Every missing or wrongly typed input shows "0" instead of throwing, since a
            // multi-binding can pass placeholder values such as DependencyProperty.UnsetValue
            // while it resolves.
            if (values.Length < 2)
            {
                return "0";
            }

            var pages = values[0] as LayoutPages;
            if (pages == null)
            {
                return "0";
            }

            var navigationPage = values[1] as LayoutPage;
            if (navigationPage == null)
            {
                return "0";
            }

            // Pages are shown one-based: index 0 displays "1". If IndexOf reports -1 for a page
            // not in the collection, "0" is shown.
            var navigationPageNumber = pages.IndexOf(navigationPage) + 1;
            // Invariant culture keeps the digits independent of the UI culture.
            return navigationPageNumber.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The convert back method is not supported so it is throw exception.
        /// </summary>
        /// <param name="value">Object to convert</param>
        /// <param name="targetTypes">The Type array to convert to</param>
        /// <param name="parameter">Extra parameter to use during the convesion process (not used)</param>
        /// <param name="culture">The culture to convert to</param>
        /// <returns>Return nothing because not supported</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotImplementedException();
        }
    }
}
