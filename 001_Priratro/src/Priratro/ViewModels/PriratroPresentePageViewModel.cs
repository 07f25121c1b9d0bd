/*
 * Gives the page an Appearing command whose body is empty, so running it loads nothing and changes
 * no state of this view model.
 */
using CommunityToolkit.Mvvm.Input;
using Priratro.Services;
using PlataformaDigital.Controls;
using PlataformaDigital.ViewModels;

namespace Priratro.ViewModels
{
    public partial class PriratroPresentePageViewModel : BaseViewModel
    {

        #region Atributos

        bool iniciado;

        #endregion

        #region Métodos

        [RelayCommand]
        private void Appearing()
        {
        }

        #endregion

    }
}
