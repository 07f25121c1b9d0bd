using System;
using Xamarin.Forms;

namespace MileZa.Controls
{
    /// <summary>
    /// WebView showing a local file (Uri is its path) or HTML text (Uri starting with '&lt;');
    /// each navigation is passed to BeginNavigate, where it can be cancelled.
    /// </summary>
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(CustomWebView), null,
                propertyChanged: (bindable, antigo, novo) => ((CustomWebView)bindable).Carrega((string)novo));

        public event EventHandler<WebNavigatingEventArgs> BeginNavigate;

        public CustomWebView()
        {
            Navigating += (sender, e) => BeginNavigate?.Invoke(this, e);
        }

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        private void Carrega(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                Source = null;
            else if (uri.TrimStart().StartsWith("<"))
                Source = new HtmlWebViewSource { Html = uri };
            else
                Source = new UrlWebViewSource { Url = new System.Uri(uri).AbsoluteUri };
        }
    }
}
