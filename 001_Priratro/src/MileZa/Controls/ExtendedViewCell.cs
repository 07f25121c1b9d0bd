using Xamarin.Forms;

namespace MileZa.Controls
{
    /// <summary>
    /// Célula com cor de fundo e cor de seleção. O toque avisa "IsSelected" e o
    /// ExtendedViewCellRenderer (Android) alterna IsSelected e pinta o fundo; por isso o setter
    /// não avisa a mudança.
    /// </summary>
    public class ExtendedViewCell : ViewCell
    {
        public bool IsSelected { get; set; }

        public Color SelectedBackgroundColor { get; set; }

        public Color BackgroundColor { get; set; }

        protected override void OnTapped()
        {
            base.OnTapped();
            OnPropertyChanged(nameof(IsSelected));
        }
    }
}
