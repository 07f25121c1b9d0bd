/*
 * Shows a Pickerbox on Android as a tappable TextView and lets the user pick a value from a
 * dialog. OnElementChanged builds the TextView, sets its text and attaches a ClickListener.
 * OnClick collects the item strings, shows them in a ListView inside an AlertDialog and writes the
 * tapped row's position back to SelectedIndex. Property changes on the Pickerbox return through
 * OnElementPropertyChanged to PickerboxPropertyChanged, which rewrites the text, resizes it or
 * opens the dialog.
 */
using MileZa.Controls;
using MileZa.Droid;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using View = Android.Views.View;
using ListView = Android.Widget.ListView;

[assembly: ExportRenderer(typeof(Pickerbox), typeof(PickerboxRenderer))]
namespace MileZa.Droid
{
    class PickerboxRenderer : ViewRenderer<Pickerbox, TextView>
    {
        /// <summary>
        /// Created in OnElementChanged; property changes that arrive before then are ignored.
        /// </summary>
        private TextView textView;

        /// <summary>
        /// Keeps the Pickerbox, context and TextView it was built with, and opens the choice dialog
        /// on each tap.
        /// </summary>
        public class ClickListener : Java.Lang.Object, IOnClickListener
        {
            Pickerbox _pickerbox;
            Context _context;
            TextView _textView;
            public ClickListener(Pickerbox pickerbox, Context _context, TextView textView)
            {
                _pickerbox = pickerbox;
                this._context = _context;
                _textView = textView;
            }

            /// <summary>
            /// Supplies the item strings to the dialog's ListView as one fixed-height row per
            /// string, using the position as the id.
            /// </summary>
            class CustomAdapter : BaseAdapter<string>
            {
                List<string> items;
                Activity context;
                public CustomAdapter(Activity context, List<string> items)
                {
                    this.context = context;
                    this.items = items;
                }
                public override long GetItemId(int position)
                {
                    return position;
                }
                public override string this[int position]
                {
                    get { return items[position]; }
                }
                public override int Count
                {
                    get { return items.Count; }
                }
                public override View GetView(int position, View convertView, ViewGroup parent)
                {
                    View view = convertView;
                    // Converts 36 density-independent pixels to pixels, so at density 2 each row
                    // is 72 px tall.
                    int height = (int)(36 * context.Resources.DisplayMetrics.Density);
                    if (view == null) // no view to re-use, create new
                        view = context.LayoutInflater.Inflate(Android.Resource.Layout.TestListItem, null);

                    // A reused row may already have layout parameters, so only its height is
                    // overwritten; a new row gets full width and that height.
                    if (view.LayoutParameters == null)
                        view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, height);
                    else
                        view.LayoutParameters.Height = height;

                    var textView = view.FindViewById<TextView>(Android.Resource.Id.Text1);
                    textView.Text = items[position];
                    textView.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                    return view;
                }
            }

            public void OnClick(View v)
            {
                // With no ItemsSource the Items list is used as it is; otherwise each source item
                // becomes its ToString text, so the dialog only ever works with strings.
                List<string> items = new List<string>();
                if (_pickerbox.ItemsSource == null)
                {
                    items = _pickerbox.Items;
                }
                else
                {
                    foreach (var item in _pickerbox.ItemsSource)
                    {
                        items.Add(item.ToString());
                    }
                }

                // Declared before the row-click handler so the handler can dismiss it; the builder
                // assigns it before Show, so it is set by the time a row can be tapped.
                AlertDialog alertDialog = null;

                LinearLayout linear = new LinearLayout(_context);
                linear.Orientation = Orientation.Vertical;

                // Sizes the list for at most six 36 dp rows: 3 items at density 1.5 give 36*3*1.5
                // = 162 px, and 10 items at density 2 give 36*6*2 = 432 px, with the remaining
                // rows scrolling.
                int height = (int)(36 * (items.Count > 6 ? 6 : items.Count) * _context.Resources.DisplayMetrics.Density);
                linear.LayoutParameters = new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent);

                int padding = (int)(10 * _context.Resources.DisplayMetrics.Density);

                linear.SetPadding(padding, padding, padding, padding);

                ListView listView = new ListView(_context);
                listView.LayoutParameters = new ViewGroup.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    height);


                linear.AddView(listView);

                // Tapping a row closes the dialog and stores that row's position as SelectedIndex,
                // which then updates the TextView through the property-change path.
                listView.ItemClick += (sender, args) =>
                {
                    alertDialog.Dismiss();
                    _pickerbox.SelectedIndex = args.Position;
                };

                using (var builder = new AlertDialog.Builder(_context))
                {
                    builder.SetView(linear);
                    // The cancel button has an empty handler, so pressing it only closes the
                    // dialog and leaves SelectedIndex as it was.
                    builder.SetNegativeButton("Cancelar", (s, a) => { });
                    alertDialog = builder.Create();
                }

                // The adapter gets its activity from Forms.Context, not from the context the
                // listener stored.
                var customAdapter = new CustomAdapter((Activity)Forms.Context, items);
                listView.Adapter = customAdapter;

                // When something is already chosen, the list scrolls to that position and its text
                // is highlighted after a delay.
                if (_pickerbox.SelectedIndex > -1)
                {
                    listView.SetSelection(_pickerbox.SelectedIndex);

                    // The wait gives the list time to create its rows before they are coloured.
                    // Only rows that exist as children are checked. Matching is by text, so every
                    // row with the chosen text turns magenta. The timer fires once, and the rows
                    // are coloured on the UI thread.
                    Timer timer = new Timer(300) { AutoReset = false };
                    timer.Elapsed += (a, b) => listView.Post(() =>
                    {
                        timer.Dispose();
                        for (int i = 0; i < listView.ChildCount; i++)
                        {
                            View child = listView.GetChildAt(i);
                            TextView childText = (TextView)child;
                            if (childText.Text == _pickerbox.SelectedItem.ToString())
                            {
                                childText.SetTextColor(Android.Graphics.Color.Magenta);
                            }
                        }
                    });
                    timer.Start();
                }

                alertDialog.Show();

            }
        }
        public PickerboxRenderer(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Pickerbox> e)
        {
            base.OnElementChanged(e);
            // A detached renderer has no new element to draw.
            if (e.NewElement == null)
                return;
            var model = e.NewElement;

            // Each new element gets a new TextView that uses the element's font size in scaled
            // pixels.
            textView = new TextView(Context);
            textView.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)model.FontSize);
            textView.Tag = this;

            // A null property name takes the placeholder branch, which sets the starting text from
            // the current selection.
            PickerboxPropertyChanged(model, null);

            textView.SetOnClickListener(new PickerboxRenderer.ClickListener(model, Context, textView));

            SetNativeControl(textView);
        }
        /// <summary>
        /// Chooses the update by the changed property name. For example, SelectedIndex -1 shows
        /// Placeholder, and SelectedIndex 2 shows Items[2] when there is no ItemsSource, otherwise
        /// ItemsSource[2].ToString().
        /// </summary>
        private void PickerboxPropertyChanged(Pickerbox model, string propertyName)
        {
            if (propertyName == null || Pickerbox.PlaceholderProperty.PropertyName == propertyName)
            {
                if (model.SelectedIndex == -1)
                {
                    textView.Text = model.Placeholder;
                }
                else
                {
                    if (model.ItemsSource == null)
                    {
                        textView.Text = model.Items[model.SelectedIndex];
                    }
                    else
                    {
                        textView.Text = model.ItemsSource[model.SelectedIndex].ToString();
                    }

                }
            }
            else if (Pickerbox.FontSizeProperty.PropertyName == propertyName)
            {
                textView.SetTextSize(Android.Util.ComplexUnitType.Sp, (float)model.FontSize);
            }
            else if (Pickerbox.SelectedIndexProperty.PropertyName == propertyName)
            {
                if (model.SelectedIndex == -1)
                {
                    textView.Text = model.Placeholder;
                }
                else
                {
                    if (model.ItemsSource == null)
                    {
                        textView.Text = model.Items[model.SelectedIndex];
                    }
                    else
                    {
                        textView.Text = model.ItemsSource[model.SelectedIndex].ToString();
                    }
                }
            }
            else if (Pickerbox.SelectedItemProperty.PropertyName == propertyName)
            {
                // For a SelectedItem change the text comes straight from the item, or from the
                // placeholder when the item is null.
                if (model.SelectedItem == null)
                {
                    textView.Text = model.Placeholder;
                }
                else
                {
                    textView.Text = model.SelectedItem.ToString();
                }
            }
            else if (Pickerbox._triggleTapProperty.PropertyName == propertyName)
            {
                // A change to _triggleTapProperty opens the dialog as if the TextView had been
                // tapped.
                textView.CallOnClick();
            }
        }
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes that arrive before the TextView exists are dropped, and the base handler is
            // skipped for them too.
            if (textView == null) return;

            base.OnElementPropertyChanged(sender, e);
            PickerboxPropertyChanged((Pickerbox)sender, e.PropertyName);
        }
    }
}
