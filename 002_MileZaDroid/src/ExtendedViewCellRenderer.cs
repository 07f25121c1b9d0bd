/*
 * Paints Android list cells for ExtendedViewCell in either their selected or their normal
 * background colour. GetCellCore sets the colour when a row view is built or reused.
 * OnCellPropertyChanged repaints the current row view when IsSelected changes and records the
 * newly selected cell in a static field that every renderer instance shares.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MileZa.Droid;
using MileZa.Controls;
using Android.Content;
using Android.Views;
using MileZa;

[assembly: ExportRenderer(typeof(ExtendedViewCell), typeof(ExtendedViewCellRenderer))]
namespace MileZa.Droid
{
    public class ExtendedViewCellRenderer : ViewCellRenderer
    {

        private Android.Views.View _cellCore;
        /// <summary>
        /// Being static, this holds one cell for all renderer instances; it is set only when a cell
        /// turns selected and is never cleared here.
        /// </summary>
        private static ExtendedViewCell _extendedViewCellSelected;
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            _cellCore = base.GetCellCore(item, convertView, parent, context);
            var cell = item as ExtendedViewCell;

            // A cell gets the selected colour only if it is flagged selected and is also the last
            // one recorded, so an older cell still flagged selected gets its normal background.
            if (cell.IsSelected && cell == _extendedViewCellSelected)
            {
                _cellCore.SetBackgroundColor(cell.SelectedBackgroundColor.ToAndroid());
            }
            else
            {
                _cellCore.SetBackgroundColor(cell.BackgroundColor.ToAndroid());
            }

            return _cellCore;
        }

        protected override void OnCellPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnCellPropertyChanged(sender, args);

            if (args.PropertyName == "IsSelected")
            {
                var extendedViewCell = sender as ExtendedViewCell;

                //alterna o selected
                extendedViewCell.IsSelected = !extendedViewCell.IsSelected;

                if (extendedViewCell.IsSelected)
                {
                    //exibe o back selected
                    _cellCore.SetBackgroundColor(extendedViewCell.SelectedBackgroundColor.ToAndroid());
                    _extendedViewCellSelected = extendedViewCell;
                }
                else
                {
                    //retorna a cor de background
                    _cellCore.SetBackgroundColor(extendedViewCell.BackgroundColor.ToAndroid());
                }

                // Schedules a new layout pass on the containing view so the changed row is
                // redrawn.
                _cellCore.Parent.RequestLayout();
            }
        }
    }
}
