/*
 * Builds the template for each flyout menu row: an icon and a title bound to the item's Icon and
 * Title, then a separator line whose colour follows the app theme. Styling comes from the
 * MenuItemIcone and MenuItemTexto style classes. Colours are looked up in the shell's resources
 * before the application's.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace Priratro {

    public partial class AppShell : Shell {

        private DataTemplate CreateMenuItemTemplate() {
            return new DataTemplate(() => {
                var icon = new Image {
                    StyleClass = new List<string> { "MenuItemIcone" },
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                icon.SetBinding(Image.SourceProperty, "Icon");

                var title = new Label {
                    StyleClass = new List<string> { "MenuItemTexto" },
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                title.SetBinding(Label.TextProperty, "Title");

                var row = new HorizontalStackLayout {
                    Margin = new Thickness(20, 0, 0, 5),
                    Spacing = 15d,
                    HeightRequest = 30d
                };
                row.Children.Add(icon);
                row.Children.Add(title);

                // The separator runs from x 10 to x 300 in the row's coordinates, a fixed length
                // that does not follow the flyout width.
                var separator = new Line {
                    X1 = 10d,
                    X2 = 300d
                };
                separator.SetAppTheme<object>(Shape.StrokeProperty, FindMenuResource("MenuTextoLight"), FindMenuResource("MenuTextoDark"));

                var layout = new VerticalStackLayout();
                layout.Children.Add(row);
                layout.Children.Add(separator);
                return layout;
            });
        }

        /// <summary>
        /// Uses the same lookup order as FindResource. A missing key gives null, so the separator
        /// has no stroke in that theme.
        /// </summary>
        private object FindMenuResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
