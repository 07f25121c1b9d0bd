/*
 * Side menu whose MenuItems collection feeds the list. ConfiguraMenu reconciles that collection
 * with the stored user's flags, keeping a fixed order and giving each entry a page factory.
 * ConfiguraLogo sets the logo image on the UI thread. Tapping an entry builds a new page from its
 * factory and hands it to App.NavigateDetail.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using MileZa.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    /// <summary>
    /// Side menu of Principal: one entry per page that only the menu opens, following the user's
    /// options, each with its count of new items.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu : ContentPage
    {
        /// <summary>
        /// Entries are matched by Id when the menu is reconfigured.
        /// </summary>
        public enum MenuItemId
        {
            Calendario,
            Notificacao,
            Circular,
            Notas,
            Frequencia,
            Material,
            Video,
            Prova,
            Enem,
            Credenciados,
            Site
        }

        public class MenuItem : INotifyPropertyChanged
        {
            private int novos;

            public event PropertyChangedEventHandler PropertyChanged;

            public MenuItemId Id { get; set; }

            public string Titulo { get; set; }

            /// <summary>
            /// A factory instead of a page, so each tap opens a fresh instance.
            /// </summary>
            public Func<Page> Pagina { get; set; }

            public int Novos
            {
                get => novos;
                // Detalhe is computed from novos, so it is notified too. For example, 3 shows "3
                // novo(s)" and 0 shows an empty string.
                set
                {
                    novos = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Novos)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Detalhe)));
                }
            }

            public string Detalhe => novos > 0 ? $"{novos} novo(s)" : "";
        }

        public ObservableCollection<MenuItem> MenuItems { get; } = new ObservableCollection<MenuItem>();

        public Menu()
        {
            InitializeComponent();
            Lista.ItemsSource = MenuItems;
            ConfiguraMenu();
            ConfiguraLogo();
        }

        /// <summary>
        /// Adds or removes entries to match the user's options, on the UI thread; Calendário and
        /// Notificações always stay, since the update counts their new items.
        /// </summary>
        public void ConfiguraMenu()
        {
            // Off the UI thread the method re-posts itself and returns, so the collection is only
            // changed on the main thread.
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(ConfiguraMenu);
                return;
            }
            // Without a user row, a blank Usuario has every flag false, leaving only Calendário
            // and Notificações.
            var usuario = Database.Connection.Table<Usuario>().FirstOrDefault() ?? new Usuario();
            var db = Database.Connection;
            // Table order is menu order. Exibe decides whether the entry is present, and Novos
            // counts rows with Novo set in its table.
            var entradas = new (MenuItemId Id, string Titulo, bool Exibe, Func<Page> Pagina, Func<int> Novos)[]
            {
                (MenuItemId.Calendario, "Calendário & Agenda", true, () => new Calendario(), () => db.Table<Evento>().Count(_ => _.Novo)),
                (MenuItemId.Notificacao, "Notificações", true, () => new Notificacoes(), () => db.Table<Notificacao>().Count(_ => _.Novo)),
                (MenuItemId.Notas, "Notas", usuario.UsaNotas, () => new Notas(), () => db.Table<Nota>().Count(_ => _.Novo)),
                (MenuItemId.Frequencia, "Frequência", usuario.UsaFrequencia, () => new Frequencia(), () => db.Table<Models.Frequencia>().Count(_ => _.Novo)),
                (MenuItemId.Material, "Materiais Complementares", usuario.UsaMaterial, () => new Materiais(), () => db.Table<Material>().Count(_ => _.Novo)),
                (MenuItemId.Video, "Videoteca", usuario.UsaVideos, () => new Videos(), () => db.Table<Models.Video>().Count(_ => _.Novo)),
                (MenuItemId.Prova, "Testes Online", usuario.UsaProvas, () => new Provas(), () => db.Table<Prova>().Count(_ => _.Novo)),
                (MenuItemId.Enem, "Questões Enem", usuario.ExibeEnem, () => new SelecionaQuestoesEnem(), () => 0),
                (MenuItemId.Credenciados, "Rede Credenciada", usuario.ExibeRede, () => new Credenciados(), () => 0),
                (MenuItemId.Site, "Site da Instituição", usuario.ExibeSite && !string.IsNullOrEmpty(usuario.SiteInstituicao),
                    () => new ConteudoWeb("Site da Instituição", usuario.SiteInstituicao), () => 0),
            };

            // posicao counts the entries kept so far. A newly shown entry therefore goes to its
            // table position, for example index 2 for Notas after Calendário and Notificações.
            var posicao = 0;
            foreach (var entrada in entradas)
            {
                var item = MenuItems.FirstOrDefault(_ => _.Id == entrada.Id);
                if (!entrada.Exibe)
                {
                    if (item != null)
                        MenuItems.Remove(item);
                    continue;
                }
                if (item == null)
                {
                    // The new-item count is read only when the entry is created. Entries already
                    // present keep their count here.
                    item = new MenuItem { Id = entrada.Id, Titulo = entrada.Titulo, Novos = entrada.Novos() };
                    MenuItems.Insert(posicao, item);
                }
                // The factory is replaced on every pass, so existing entries capture the current
                // usuario, for example a changed SiteInstituicao.
                item.Pagina = entrada.Pagina;
                posicao++;
            }
        }

        /// <summary>
        /// Shows the institution's logo, or the app's own when there is none.
        /// </summary>
        public void ConfiguraLogo()
        {
            // The row is read on the calling thread, and only the image assignment is posted to
            // the UI thread.
            var logotipo = Database.Connection.Table<Usuario>().FirstOrDefault()?.Logotipo;
            // The stream factory decodes the base64 text into a new MemoryStream each time the
            // image asks for its stream.
            Device.BeginInvokeOnMainThread(() => Logo.Source = string.IsNullOrEmpty(logotipo)
                ? ImageSource.FromResource("MileZa.Resources.Images.logo_priratro.png", typeof(Menu).GetTypeInfo().Assembly)
                : ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(logotipo))));
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // Pagina builds a new page for every tap.
            await App.NavigateDetail(((MenuItem)e.Item).Pagina());
        }
    }
}
