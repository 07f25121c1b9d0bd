/*
 * Wraps a Picker so a view model can bind a list, the current item and a command. A change to
 * ItemSource or CurrentItem runs Sincronizar, which pushes the list and the matching index into
 * the inner Picker while sincronizando is set. The Picker's index-changed handler ignores changes
 * made during that and any that match CurrentItem, so only a new choice by the user reaches
 * Escolher. Escolher sets CurrentItem, which writes back through the two-way binding, and then
 * runs the command.
 */
using System.Collections;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PlataformaDigital.Controls
{
    /// <summary>
    /// Selection field over a <see cref="Picker"/> showing each item's <see cref="DisplayMember"/>; runs
    /// <see cref="CurrentItemChangedCommand"/> only when the user picks an item, not when code sets <see cref="CurrentItem"/>.
    /// </summary>
    public class PickerControl : ContentView
    {
        public static readonly BindableProperty ItemSourceProperty = BindableProperty.Create(nameof(ItemSource), typeof(IList), typeof(PickerControl),
            propertyChanged: (b, _, _) => ((PickerControl)b).Sincronizar());
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(object), typeof(PickerControl),
            defaultBindingMode: BindingMode.TwoWay, propertyChanged: (b, _, _) => ((PickerControl)b).Sincronizar());
        /// <summary>
        /// A null or empty DisplayMember clears the display binding; otherwise the Picker shows
        /// each item's property with that name.
        /// </summary>
        public static readonly BindableProperty DisplayMemberProperty = BindableProperty.Create(nameof(DisplayMember), typeof(string), typeof(PickerControl),
            propertyChanged: (b, _, n) => ((PickerControl)b).picker.ItemDisplayBinding = string.IsNullOrEmpty((string)n) ? null : new Binding((string)n));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(PickerControl),
            propertyChanged: (b, _, n) => ((PickerControl)b).picker.Title = (string)n);
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(PickerControl),
            propertyChanged: (b, _, n) => ((PickerControl)b).picker.TitleColor = (Color)n);
        /// <summary>
        /// No change callback, so a new command only affects later choices.
        /// </summary>
        public static readonly BindableProperty CurrentItemChangedCommandProperty = BindableProperty.Create(nameof(CurrentItemChangedCommand), typeof(ICommand), typeof(PickerControl));

        private readonly Picker picker = new Picker();
        /// <summary>
        /// True while Sincronizar writes to the Picker, so those writes are not taken as the user's
        /// choice.
        /// </summary>
        private bool sincronizando;

        public PickerControl()
        {
            picker.SelectedIndexChanged += (_, _) =>
            {
                // Trocas da lista também mudam o índice; só um item diferente do atual é escolha do usuário.
                if (!sincronizando && picker.SelectedItem != null && !Equals(picker.SelectedItem, CurrentItem))
                    Escolher(picker.SelectedItem);
            };
            Content = picker;
        }

        public IList ItemSource { get => (IList)GetValue(ItemSourceProperty); set => SetValue(ItemSourceProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public ICommand CurrentItemChangedCommand { get => (ICommand)GetValue(CurrentItemChangedCommandProperty); set => SetValue(CurrentItemChangedCommandProperty, value); }

        /// <summary>
        /// The user's choice: makes <paramref name="item"/> the current item and runs the command.
        /// </summary>
        public void Escolher(object item)
        {
            // Setting it runs Sincronizar through the property callback, which finds the Picker
            // already at that index.
            CurrentItem = item;
            // With no command, or with CanExecute false, the command is skipped; the current item
            // is set either way.
            if (CurrentItemChangedCommand?.CanExecute(item) ?? false)
                CurrentItemChangedCommand.Execute(item);
        }

        private void Sincronizar()
        {
            sincronizando = true;
            // Reassigns only for a new list instance, since setting ItemsSource rebuilds the
            // Picker's items and index.
            if (picker.ItemsSource != ItemSource)
                picker.ItemsSource = ItemSource;
            // IndexOf gives -1 for an item not in the list, such as a CurrentItem left over from
            // an earlier list, and -1 clears the selection.
            picker.SelectedIndex = ItemSource == null || CurrentItem == null ? -1 : ItemSource.IndexOf(CurrentItem);
            sincronizando = false;
        }
    }
}
