/*
 * Page code-behind whose constructor builds the layout declared in its XAML.
 */
using Maui.PDFView;
namespace Priratro.Pages;
public partial class CoberturasPage : ContentPage
{
    public CoberturasPage()
	{
		InitializeComponent();
    }
}
