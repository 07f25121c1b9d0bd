/*
 * XAML markup extension that turns a resource name into an ImageSource. It loads from the assembly
 * containing this class. Source is the content property, so the name can be written as the
 * element's content.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MileZa.Extensions
{
    /// <summary>
    /// Image embedded in the assembly, by resource name (e.g. MileZa.Resources.Images.icone_novo.png).
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension<ImageSource>
    {
        public string Source { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            // A null name yields no image instead of a resource lookup.
            return Source == null ? null : ImageSource.FromResource(Source, typeof(ImageResourceExtension).GetTypeInfo().Assembly);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
