using System.Globalization;
using Microsoft.Maui.Controls;

namespace PlataformaDigital.Converters
{
    /// <summary>
    /// Converte um texto HTML na fonte de um WebView.
    /// </summary>
    public class StringToHtmlSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            new HtmlWebViewSource { Html = value as string ?? "" };

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
