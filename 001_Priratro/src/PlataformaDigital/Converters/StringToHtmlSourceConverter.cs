/*
 * Turns bound HTML text into a WebView source, one way only.
 */
using System.Globalization;
using Microsoft.Maui.Controls;

namespace PlataformaDigital.Converters
{
    /// <summary>
    /// Turns HTML text into a WebView source.
    /// </summary>
    public class StringToHtmlSourceConverter : IValueConverter
    {
        /// <summary>
        /// Null or non-string values give an empty page rather than null Html.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            new HtmlWebViewSource { Html = value as string ?? "" };

        /// <summary>
        /// Converting back from a WebView source is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
