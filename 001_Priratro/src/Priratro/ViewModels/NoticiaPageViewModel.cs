/*
 * Holds a news item, and each time it is set rebuilds Texto as HTML, with the internal title as a
 * bold, enlarged paragraph ahead of the body.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Priratro.Models;
using PlataformaDigital.ViewModels;

namespace Priratro.ViewModels;

public partial class NoticiaPageViewModel : BaseViewModel
{
    [ObservableProperty] private Noticia noticia = null!;
    [ObservableProperty] private string texto = null!;

    partial void OnNoticiaChanged(Noticia value)
    {
        Texto = $"<p><big><strong>{value.TituloInterno}</strong></big></p>" + value.Texto;
    }
}
