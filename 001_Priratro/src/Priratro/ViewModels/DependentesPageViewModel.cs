/*
 * Shows the records stored in data/segurados.json under the app data folder and marks the one
 * whose Matricula matches Global.SeguradoCorrente. On appearing, it sets up the shell menu and
 * shows the institution's name and logo. It then reloads the list and shows any pending
 * notifications. Selecting a record moves the mark, switches Global.SeguradoCorrente and opens the
 * card page. ForcarRecarga rebuilds only the list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using PlataformaDigital.Controls;
using PlataformaDigital.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PlataformaDigital.ViewModels;

namespace Priratro.ViewModels
{
    public partial class DependentesPageViewModel : BaseViewModel
    {
        [ObservableProperty]
        ImageSource logoInstituicao;

        [ObservableProperty]
        string nomeInstituicao;

        [ObservableProperty]
        ObservableCollection<Models.Segurado> itens;

        bool iniciado = false;

        [RelayCommand]
        async void Appearing()
        {
            if (iniciado)
            {
                iniciado = true;
            }

            ((AppShell)Microsoft.Maui.Controls.Application.Current.MainPage).PreparaMenu();
            ((AppShell)Microsoft.Maui.Controls.Application.Current.MainPage).PaginaPrincipalCarregada = true;


            NomeInstituicao = Global.Instituicao.Nome;

            if (!string.IsNullOrEmpty(Global.Instituicao.Logo))
            {
                // The logo is kept as Base64, and the stream factory decodes it again each time
                // the image source opens the stream.
                LogoInstituicao = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(Global.Instituicao.Logo)));
            }
            else
            {
                LogoInstituicao = null;
            }

            var arquivo = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "data", "segurados.json");
            var texto = File.ReadAllText(arquivo);

            // Itens is replaced as a whole instead of being changed in place, so a bound view
            // receives a single property change.
            Itens = new ObservableCollection<Models.Segurado>(JsonConvert.DeserializeObject<List<Models.Segurado>>(texto));

            // First throws if no record has the current Matricula, so the file must contain the
            // current insured record.
            Itens.First(b => b.Matricula == Global.SeguradoCorrente.Matricula).Selecionado = true;

			List<Models.Notificacao> lista = new List<Models.Notificacao>();

			arquivo = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "data", "notificacoes_pendentes.json");
			if (File.Exists(arquivo))
			{
				texto = File.ReadAllText(arquivo);

				lista = JsonConvert.DeserializeObject<List<Models.Notificacao>>(texto);

				// The file is emptied before any dialog opens, so each pending notification is
				// shown only once.
				File.WriteAllText(arquivo, JsonConvert.SerializeObject(new List<Models.Notificacao>()));
			}

			if (lista.Count > 0)
			{
				foreach (var notificacao in lista)
				{
					// Each dialog is awaited before the next one opens, so notifications appear in
					// file order.
					await DialogoControl.Open(notificacao.Titulo, notificacao.Mensagem, false);
				}
			}

		}

        [RelayCommand]
        async Task Selecionar(Models.Segurado Segurado)
        {
            // The old mark must be cleared before Global.SeguradoCorrente changes, because after
            // that this lookup would find the new record.
            Itens.First(b => b.Matricula == Global.SeguradoCorrente.Matricula).Selecionado = false;
            Segurado.Selecionado = true;

            // The global takes the matching object from Global.Segurados, not the list item that
            // was tapped.
            Global.SeguradoCorrente = Global.Segurados.First(b => b.Matricula == Segurado.Matricula);

            await Shell.Current.Navigation.PushAsync(new Pages.CarteirinhaPage());
        }

        [RelayCommand]
        async Task Incluir()
        {
            await Shell.Current.Navigation.PushAsync(new Pages.IncluirDependentePage());
        }

        public void ForcarRecarga()
        {
			var arquivo = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "data", "segurados.json");
			var texto = File.ReadAllText(arquivo);

			// This is the same reload as in Appearing, without the menu, logo or notification
			// steps.
			Itens = new ObservableCollection<Models.Segurado>(JsonConvert.DeserializeObject<List<Models.Segurado>>(texto));

			Itens.First(b => b.Matricula == Global.SeguradoCorrente.Matricula).Selecionado = true;
		}
    }
}
