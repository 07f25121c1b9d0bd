using System.ComponentModel;

namespace MileZa
{
    /// <summary>
    /// Valor ligado à tela pelo caminho "Texto", que avisa quando muda.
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
