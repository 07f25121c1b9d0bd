/*
 * Displays the shared PDFView element on Android with the barteksc native PDF viewer. When an
 * element attaches, it creates the viewer, makes it the native control and, if the element has a
 * Uri, loads that path as a local file.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MileZa.Controls;
using Android.Graphics;
using Android.Content;
using MileZa.Droid.Renderers;
using Java.IO;

[assembly: ExportRenderer(typeof(PDFView), typeof(PDFViewRenderer))]
namespace MileZa.Droid.Renderers
{
    public class PDFViewRenderer : ViewRenderer<PDFView, Com.Github.Barteksc.Pdfviewer.PDFView>
    {

        Android.Content.Context context;
        List<Android.Graphics.Bitmap> pages = new List<Android.Graphics.Bitmap>();
        public PDFViewRenderer(Android.Content.Context context) : base(context)
        {
            this.context = context;
            
        }

        protected override void OnElementChanged(ElementChangedEventArgs<PDFView> e)
        {
            base.OnElementChanged(e);

            // Detach events with no new element create and load nothing.
            if (e.NewElement != null)
            {
                var view = Element;

                Com.Github.Barteksc.Pdfviewer.PDFView viewer = new Com.Github.Barteksc.Pdfviewer.PDFView(context, null);
                // This must come before the load, because Control returns the viewer registered
                // here.
                this.SetNativeControl(viewer);

                if (view.Uri != null)
                {
                    // Uri is passed to java.io.File as a file-system path string, not parsed as a
                    // URI.
                    File file = new File(view.Uri);
                    Control.FromFile(file).Load();
                }
            }
        }
    }
}
