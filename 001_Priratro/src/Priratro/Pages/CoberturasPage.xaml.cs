using Maui.PDFView;
using Priratro.Util;
namespace Priratro.Pages;
public partial class CoberturasPage : ContentPage
{
    public CoberturasPage()
	{
		InitializeComponent();
    }
}
