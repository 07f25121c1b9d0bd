/*
 * Shows the first stored Usuario's name and makes the Email and Telefone labels tappable, opening
 * a mail or phone link built from each label's own text.
 */
using MileZa.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Inicio : ContentPage
    {
        public Inicio()
        {
            // Must run first, since it creates the Corretor, Email and Telefone labels used below.
            InitializeComponent();
            
            Usuario usuario = Database.Connection.Table<Usuario>().FirstOrDefault();
            Corretor.Text = usuario.Nome;

            // Each tap passes its own label as sender, so the handlers read whatever text it shows
            // at tap time.
            Email.GestureRecognizers.Add(new TapGestureRecognizer((view) =>
            {
                // handle the tap
                OnEmailClicked(Email, null);
            }));
            Telefone.GestureRecognizers.Add(new TapGestureRecognizer((view) =>
            {
                // handle the tap
                OnTelefoneClicked(Telefone, null);
            }));
        }

        void OnEmailClicked(object sender, EventArgs e)
        {
            var email = (sender as Label).Text;
            Device.OpenUri(new Uri($"mailto:{email}"));
        }

        void OnTelefoneClicked(object sender, EventArgs e)
        {
            var telefone = (sender as Label).Text;
            Device.OpenUri(new Uri($"tel:{telefone}"));
        }
    }
}
