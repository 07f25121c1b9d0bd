/*
 * Page whose constructor only loads the controls declared in its XAML.
 */
namespace Priratro.Pages;

public partial class CotacaoPage : ContentPage
{
  public CotacaoPage()
  {
    InitializeComponent();
  }
}
