/*
 * WebView subclass with a Resized event raised through its static OnResized method.
 */
using System;
using Xamarin.Forms;

namespace MileZa
{
    public class ExtendedWebView : WebView
    {
        public event EventHandler Resized;

        public static void OnResized(ExtendedWebView webView)
        {
            // Raises nothing when no handler is subscribed.
            webView.Resized?.Invoke(webView, System.EventArgs.Empty);
        }
    }
}
