/*
 * Holds the state that the renderer reads and writes. ItemsSource, or Items when it is null,
 * supplies the list. SelectedIndex, bound two-way, drives SelectedItem and then
 * SelectedIndexChanged. Flipping _triggleTap is how a request to open the list reaches the
 * renderer. Replacing ItemsSource resets the selection to -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MileZa.Controls
{
    /// <summary>
    /// Choice box drawn by the Android PickerboxRenderer: shows the chosen item or Placeholder, and
    /// ShowItems() opens the list. Items come from ItemsSource (by ToString) or, without it, Items.
    /// </summary>
    public class Pickerbox : View
    {
        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(Pickerbox), "");

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Pickerbox), 14d);

        /// <summary>
        /// A change callback fires only when the value differs, so an index that is already -1
        /// raises nothing here. SelectedItem is already null in that case.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Pickerbox), null,
                propertyChanged: (bindable, antigo, novo) => ((Pickerbox)bindable).SelectedIndex = -1);

        /// <summary>
        /// Every real change recomputes SelectedItem before SelectedIndexChanged is raised, so
        /// handlers of the event see the new item.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Pickerbox), -1, BindingMode.TwoWay,
                propertyChanged: (bindable, antigo, novo) => ((Pickerbox)bindable).OnSelectedIndexChanged());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Pickerbox), null);

        /// <summary>
        /// Only changes of this value matter, not the value itself.
        /// </summary>
        public static readonly BindableProperty _triggleTapProperty =
            BindableProperty.Create(nameof(_triggleTap), typeof(bool), typeof(Pickerbox), false);

        public event EventHandler SelectedIndexChanged;

        /// <summary>
        /// Used only while ItemsSource is null. Adding to it does not reset or recompute the
        /// selection.
        /// </summary>
        public List<string> Items { get; } = new List<string>();

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            // The setter is private, so SelectedItem is only ever derived from SelectedIndex.
            private set { SetValue(SelectedItemProperty, value); }
        }

        public bool _triggleTap
        {
            get { return (bool)GetValue(_triggleTapProperty); }
            set { SetValue(_triggleTapProperty, value); }
        }

        /// <summary>
        /// Asks the renderer to open the item list.
        /// </summary>
        public void ShowItems()
        {
            // Flipping instead of setting true changes the value on every call, so repeated calls
            // each raise a property change.
            _triggleTap = !_triggleTap;
        }

        private void OnSelectedIndexChanged()
        {
            // An index outside the list gives null instead of throwing. For example, -1, or 5 with
            // three items, both clear SelectedItem.
            IList itens = ItemsSource ?? Items;
            SelectedItem = SelectedIndex >= 0 && SelectedIndex < itens.Count ? itens[SelectedIndex] : null;
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
