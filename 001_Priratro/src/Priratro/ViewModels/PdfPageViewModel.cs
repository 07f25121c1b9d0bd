/*
 * Holds one observable string, Source, which raises a change notification whenever it is given a
 * different value.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Priratro.Models;
using PlataformaDigital.ViewModels;

namespace Priratro.ViewModels
{
    public partial class PdfPageViewModel : BaseViewModel
    {

        #region Atributos

        [ObservableProperty]
        string source;

        #endregion

    }
}
