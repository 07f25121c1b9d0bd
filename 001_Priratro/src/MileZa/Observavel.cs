using System.ComponentModel;

namespace MileZa
{
    /// <summary>
    /// Value bound to the screen through the "Texto" path; notifies when it changes.
    /// </summary>
    public class Observavel<T> : INotifyPropertyChanged
    {
        private T texto;

        public Observavel(T texto)
        {
            this.texto = texto;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Texto
        {
            get => texto;
            set
            {
                texto = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Texto)));
            }
        }
    }
}
