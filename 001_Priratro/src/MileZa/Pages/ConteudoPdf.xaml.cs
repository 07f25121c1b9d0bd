/*
 * Shows a titled page whose Navegador control displays the given file, with the page and control
 * sharing one color parsed from a string such as "White".
 */
using MileZa.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConteudoPdf : ContentPage
    {
        public ConteudoPdf(string Titulo, string Arquivo, string BackgroundColor = "White")
        {
            InitializeComponent();

            ColorTypeConverter conv = new ColorTypeConverter();

            this.Title = Titulo;
            
            this.BackgroundColor = (Color)conv.ConvertFromInvariantString(BackgroundColor);
            
            Navegador.BackgroundColor = (Color)conv.ConvertFromInvariantString(BackgroundColor);
            
            // No navigation handler is attached here, so links inside the file are not
            // intercepted.
            Navegador.Uri = Arquivo;
        }
    }
}
