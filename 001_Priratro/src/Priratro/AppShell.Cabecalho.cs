/*
 * Builds the shell's flyout menu in code. The constructor loads the XAML first, then sets the
 * header template, footer and item template, and makes the shell its own binding context, so the
 * header's LogoInstituicao and NomeInstituicao bindings read properties of the shell. Colours and
 * the converter come from FindResource, which looks in the shell's resources before the
 * application's.
 */
using Priratro.Pages;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Priratro
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            FlyoutHeaderTemplate = CreateFlyoutHeaderTemplate();
            FlyoutFooter = CriarRodapeMenu();
            ItemTemplate = CreateMenuItemTemplate();
            BindingContext = this;
        }

        // Cabeçalho do menu com logo e nome da instituição
        private DataTemplate CreateFlyoutHeaderTemplate()
        {
            // The factory runs each time the header is built, so every header gets its own grid,
            // image and label.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10, 0, 40, 0),
                    Margin = new Thickness(0, 40, 0, 0),
                    ColumnSpacing = 10,
                    ColumnDefinitions = new ColumnDefinitionCollection(
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Star))
                };
                grid.SetValue(VisualElement.BackgroundColorProperty, FindResource("MenuFundo"));

                var logo = new Image
                {
                    HeightRequest = 80,
                    Margin = new Thickness(10, 0, 0, 10),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(logo, 0);
                logo.SetBinding(Image.SourceProperty, "LogoInstituicao");
                // The logo is shown only while LogoInstituicao is not null, so without a logo the
                // name is shown alone.
                logo.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("LogoInstituicao", converter: FindResource("IsNotNullConverter") as IValueConverter));
                grid.Children.Add(logo);

                var nome = new Label
                {
                    Margin = new Thickness(0, 10),
                    TextTransform = TextTransform.Uppercase,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(nome, 1);
                nome.SetBinding(Label.TextProperty, "NomeInstituicao");
                // The text colour follows the app theme: MenuTextoLight in light mode and
                // MenuTextoDark in dark mode.
                nome.SetAppTheme(Label.TextColorProperty, FindResource("MenuTextoLight"), FindResource("MenuTextoDark"));
                grid.Children.Add(nome);

                return grid;
            });
        }

        /// <summary>
        /// Returns null when neither the shell's dictionary nor the application's holds the key.
        /// </summary>
        private object? FindResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }
    }
}
