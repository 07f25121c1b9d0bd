/*
 * Lists the active students from the local database and lets the user pick one or add another. The
 * list is rebuilt each time the page appears, and each row's Id holds the student ID as text. A
 * tap parses that Id back, stores the student's ID and name in Setting.Current and then opens
 * Carteirinha.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MileZa.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Plugin.FirebasePushNotification;
using System.IO;
using Xamarin.Forms.Internals;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Filhos : ContentPage
    {

        public Filhos()
        {
            InitializeComponent();
            var usuario = Database.Connection.Table<Usuario>().FirstOrDefault();

            if (!string.IsNullOrEmpty(usuario.Logotipo))
            {
                // The school logo is stored as Base64 text on the first Usuario row and is decoded
                // into bytes inside the stream factory.
                LogoEscola.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(usuario.Logotipo)));
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A waiting popup covers the page while the list is built, and PopAllAsync at the end
            // closes it.
            await PopupNavigation.Instance.PushAsync(new Pages.Aguardar(), true);
            var itens = new List<ListItem>();
            
            foreach (var aluno in Database.Connection.Table<Aluno>().Where(_=> _.Ativo == true).OrderByDescending(_=>_.Nome))
            {
                // The row text joins enrollment number and class: Matricula 123 with Turma 3A
                // gives "123 - 3A", while an empty Turma gives just "123".
                itens.Add(new ListItem()
                {
                    Id = aluno.ID.ToString(),
                    Titulo = aluno.Nome,
                    Texto = aluno.Matricula + (!String.IsNullOrEmpty(aluno.Turma) ? String.Format(" - {0}", aluno.Turma) : "")
                });
            }

            Lista.ItemsSource = itens.ToArray();

            // The add button stays visible only while fewer than six active students are listed.
            btnIncluir.IsVisible = itens.Count < 6;

            await PopupNavigation.Instance.PopAllAsync(true);
        }

       
        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (ListItem)((ListView)sender).SelectedItem;
            var idAluno = Int32.Parse(item.Id);

            var aluno = Database.Connection.Table<Aluno>().FirstOrDefault(_ => _.ID == idAluno);

            ((ListView)sender).SelectedItem = null;
            // The selection was cleared just above so the same row can be tapped again.
            Setting.Current.IdAlunoSelecionado = idAluno;
            Setting.Current.NomeAlunoSelecionado = aluno.Nome;
            await App.NavigateDetail(new Carteirinha());
        }

        private async void OnIncluirClicked(object sender, EventArgs e)
        {
            await App.NavigateDetail(new IncluirFilho());
        }
    }
}
