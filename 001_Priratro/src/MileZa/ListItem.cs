/*
 * Bindable list row. Every property setter goes through Altera, which stores the value and raises
 * PropertyChanged under the calling property's name. ToString returns Titulo, so controls that
 * display items by ToString show the title.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MileZa
{
    /// <summary>
    /// Item of the lists and of the user-type choice; notifies the screen of changes.
    /// </summary>
    public class ListItem : INotifyPropertyChanged
    {
        private string id;
        private string titulo;
        private string texto;
        private bool novo;
        private bool editavel;
        private bool expirado;
        private Observavel<string> maisInformacoes;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get => id; set => Altera(ref id, value); }

        public string Titulo { get => titulo; set => Altera(ref titulo, value); }

        public string Texto { get => texto; set => Altera(ref texto, value); }

        public bool Novo { get => novo; set => Altera(ref novo, value); }

        public bool Editavel { get => editavel; set => Altera(ref editavel, value); }

        public bool Expirado { get => expirado; set => Altera(ref expirado, value); }

        /// <summary>
        /// Replacing the whole MaisInformacoes object notifies here. Changes to its text notify
        /// through that object's own Texto.
        /// </summary>
        public Observavel<string> MaisInformacoes { get => maisInformacoes; set => Altera(ref maisInformacoes, value); }

        public override string ToString() => Titulo;

        /// <summary>
        /// Notifies on every set, even when the value is unchanged. CallerMemberName supplies the
        /// name of the setter's property, for example "Titulo".
        /// </summary>
        private void Altera<T>(ref T campo, T valor, [CallerMemberName] string propriedade = null)
        {
            campo = valor;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propriedade));
        }
    }
}
