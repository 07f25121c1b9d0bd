using Xamarin.Forms;

namespace MileZa.Controls
{
    /// <summary>
    /// Cell with background and selection colours. A tap raises "IsSelected"; the Android
    /// ExtendedViewCellRenderer toggles it and paints the background, so the setter does not notify.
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
