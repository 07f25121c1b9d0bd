/*
 * Renders a card with SkiaSharp each time the page appears, from an XML layout resource, and shows
 * the result in cartao. The root sets the canvas size in px. The children of its "frente" element
 * are image, text and rectangle items, and they are drawn in reverse document order, so items that
 * come earlier in the XML end up on top. Before drawing, the code edits the XML tree itself: rows
 * with an empty parent value are removed and the rows below are moved up. Because the element
 * sequence is enumerated again while drawing, removed items are not drawn. Text is cleaned,
 * title-cased for name fields and shortened until it fits its width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MileZa.Utils;

using Plugin.Media;

using SkiaSharp;

namespace MileZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Teste : ContentPage
    {
        private bool frente = true;

        public Teste ()
		{
			InitializeComponent ();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The whole layout is parsed again on every appearance, so edits made to the tree
            // below never carry over to the next render.
            XElement card = XElement.Parse(Tools.StringFromResource("Images/carteirinha.xml"));

            // Sizes are read as integers after the "px" suffix is stripped; "640px" becomes 640.
            // The width and height variables are reused below for each item's size, after the
            // surface size has already been fixed.
            int largura = int.Parse(card.Attribute("width").Value.Replace("px", ""));
            int altura = int.Parse(card.Attribute("height").Value.Replace("px", ""));
            using (var surface = SKSurface.Create(new SKImageInfo(largura, altura)))
            {
                var canvas = surface.Canvas;
                canvas.Clear(SKColors.White);

                // Elements() is lazy, so every later FirstOrDefault, Count and ElementAt call
                // walks the current children again and no longer sees anything removed with
                // Remove().
                IEnumerable<XElement> elements = card.Element("frente").Elements();

                XElement modificacao;
                // The filiation rework only runs when a "legendafiliacao" caption exists. ypaimae
                // ends up holding the y value of the row that was freed, or stays empty if neither
                // parent row was removed.
                if ((modificacao = elements.FirstOrDefault(e => e.Attribute("name") != null && e.Attribute("name").Value == "legendafiliacao")) != null)
                {
                    string ypaimae = "";

                    XElement pai = elements.FirstOrDefault(e => e.Attribute("name") != null && e.Attribute("name").Value == "pai");
                    XElement mae = elements.FirstOrDefault(e => e.Attribute("name") != null && e.Attribute("name").Value == "mae");

                    // When the father value is empty, the mother row takes the father's y and the
                    // mother's old y becomes the freed row. For example, pai y=200 and mae y=230
                    // give mae y=200 and ypaimae "230".
                    if (string.IsNullOrEmpty(pai.Attribute("value")?.Value))
                    {
                        ypaimae = mae.Attribute("y").Value;
                        mae.Attribute("y").Value = pai.Attribute("y").Value;
                        pai.Remove();
                    }

                    // This runs after the swap above, so when both values are empty the mother's y
                    // is already the father's old one. With the numbers above, ypaimae becomes
                    // "200" and both rows are removed.
                    if (string.IsNullOrEmpty(mae.Attribute("value")?.Value))
                    {
                        ypaimae = mae.Attribute("y").Value;
                        mae.Remove();
                    }

                    // The y values are compared as raw strings, including any "px" suffix. The
                    // caption is dropped only when it sits exactly on the freed row.
                    if (modificacao.Attribute("y").Value == ypaimae)
                    {
                        modificacao.Remove();
                    }

                    // The birth caption, the birth value and the course row are all moved to the
                    // freed y so they close the gap left by the removed parent row.
                    if (ypaimae != "")
                    {
                        if ((modificacao = elements.FirstOrDefault(e => e.Attribute("name") != null && e.Attribute("name").Value == "legendanascimento")) != null)
                        {
                            modificacao.Attribute("y").Value = ypaimae;
                        }

                        if ((modificacao = elements.FirstOrDefault(e => e.Attribute("name") != null && e.Attribute("name").Value == "nascimento")) != null)
                        {
                            modificacao.Attribute("y").Value = ypaimae;
                        }

                        if ((modificacao = elements.FirstOrDefault(e => e.Attribute("name") != null && e.Attribute("name").Value == "turmacurso")) != null)
                        {
                            modificacao.Attribute("y").Value = ypaimae;
                        }
                    }
                }

                // The loop walks backwards, so the last XML child is painted first and the first
                // child is painted last, on top of the others.
                for (int index = elements.Count() - 1; index >= 0; index--)
				{
                    XElement element = elements.ElementAt(index);

                    if (element.Name == "image")
                    {
                        int x = int.Parse(element.Attribute("x").Value.Replace("px", ""));
                        int y = int.Parse(element.Attribute("y").Value.Replace("px", ""));
                        largura = int.Parse(element.Attribute("width").Value.Replace("px", ""));
                        altura = int.Parse(element.Attribute("height").Value.Replace("px", ""));
                        // The "source" attribute holds the picture as base64. It is decoded,
                        // resized to the item's width and height, and drawn with its top-left
                        // corner at x,y.
                        using var fonte = new System.IO.MemoryStream(System.Convert.FromBase64String(element.Attribute("source").Value));
                        using var original = SKBitmap.Decode(fonte);
                        using var bitmap = original.Resize(new SKSizeI(largura, altura), SKFilterQuality.High);
                        canvas.DrawBitmap(bitmap, x, y);
                        canvas.Flush();
                    }
                    else if (element.Name == "text")
                    {
                        int x = int.Parse(element.Attribute("x").Value.Replace("px", ""));
                        int y = int.Parse(element.Attribute("y").Value.Replace("px", ""));

                        // A width of 0 means the text has no box: it is neither shortened nor
                        // aligned, and it is drawn starting at x.
                        largura = 0;
                        if (element.Attribute("width") != null)
                        {
                            largura = int.Parse(element.Attribute("width").Value.Replace("px", ""));
                        }

                        // Only "center" and "right" change the alignment, and any other value
                        // leaves it at left. The alignment only takes effect when a width is
                        // given, because it is applied by moving x rather than through the paint.
                        int alinhamento = (int)SKTextAlign.Left;
                        if (element.Attribute("text-align") != null) {
                            if (element.Attribute("text-align").Value == "center")
                            {
                                alinhamento = (int)SKTextAlign.Center;
                            }
                            else if (element.Attribute("text-align").Value == "right")
                            {
                                alinhamento = (int)SKTextAlign.Right;
                            }
                        }

                        string text = element.Attribute("value").Value.Trim();
                        // Runs of two or more spaces become one, so "Ana  Maria" becomes "Ana
                        // Maria" and later single-space splits do not produce empty words.
                        var regex = new System.Text.RegularExpressions.Regex("[ ]{2,}", System.Text.RegularExpressions.RegexOptions.None);
                        text = regex.Replace(text, " ");

                        float textsize = 0;
                        // Point sizes are multiplied by 4.2, so "10pt" becomes 42. Any other value
                        // is read as px, and the invariant culture makes "." the decimal
                        // separator.
                        if (element.Attribute("font-size").Value.Contains("pt"))
                        {
                            textsize = float.Parse(element.Attribute("font-size").Value.Replace("pt", ""), System.Globalization.CultureInfo.InvariantCulture) * 4.2f;
                        }
                        else
                        {
                            textsize = float.Parse(element.Attribute("font-size").Value.Replace("px", ""), System.Globalization.CultureInfo.InvariantCulture);
                        }

                        string fontfamily = element.Attribute("font-family").Value;
                        // The hex colour is forced fully opaque: "#1A2B3C" becomes 0xFF1A2B3C.
                        UInt32 color = 0xFF000000 | Convert.ToUInt32(element.Attribute("color").Value.Replace("#", ""), 16);

                        // The font comes from an embedded resource named after font-family; a
                        // family F resolves to MileZa.Resources.Fonts.F.ttf.
                        System.IO.Stream fontdata = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("MileZa.Resources.Fonts." + fontfamily + ".ttf");
                        using (var paint = new SKPaint())
                        {
                            using (var typeface = SKTypeface.FromStream(fontdata))
                            {
                                string name = element.Attribute("name")?.Value;
                                if (name == "nome" || name == "pai" || name == "mae" || name == "turmacurso")
                                {
                                    // Spaces before and then after an apostrophe or acute accent
                                    // are removed, so "D ' Avila" becomes "D'Avila".
                                    regex = new System.Text.RegularExpressions.Regex("[ ]([´'])", System.Text.RegularExpressions.RegexOptions.None);
                                    text = regex.Replace(text, "$1");
                                    regex = new System.Text.RegularExpressions.Regex("([´'])[ ]", System.Text.RegularExpressions.RegexOptions.None);
                                    text = regex.Replace(text, "$1");

                                    // The text is lower-cased and split on whitespace. Each word
                                    // that does not match the pattern and is not one of the
                                    // particles da, de, do, e, dos, das gets an uppercase first
                                    // letter, so "maria da silva" becomes "Maria da Silva".
                                    string[] words = text.ToLower().Split();
                                    for (int index2 = 0; index2 < words.Length; index2++)
                                    {
                                        regex = new System.Text.RegularExpressions.Regex("^M{0,3}(CM|CD|D?C{0,3})(XC|XL|L?X{0,3})(IX|IV|V?I{0,3})$");
                                        if (regex.IsMatch(words[index2]))
                                        {
                                            words[index2] = words[index2].ToUpper();
                                        }
                                        else if (!" da de do e dos das ".Split(' ').Contains(words[index2]))
                                        {
                                            words[index2] = words[index2].Substring(0, 1).ToUpper() + words[index2].Substring(1);
                                        }
                                    }
                                    text = string.Join(" ", words);
                                }

                                paint.TextSize = textsize;
                                paint.IsAntialias = true;
                                paint.Color = new SKColor(color);
                                paint.Typeface = typeface;

                                if (largura > 0)
                                {
                                    SKRect rect = SKRect.Empty;
                                    // MeasureText returns the advance width that is compared with
                                    // the box width, and it fills rect with the text bounds.
                                    float width = paint.MeasureText(text, ref rect);
                                    if (width > largura)
                                    {
                                        // Encurta a escrita do nome
                                        if (name == "nome" || name == "pai" || name == "mae")
                                        {
                                            var words = text.Split();
                                            // Shortening starts at the third word, or at the
                                            // fourth when the second word is a particle. This
                                            // keeps the first name and a compound first name such
                                            // as "Maria da Silva ..." intact.
                                            int recuo = words.Length > 1 && " da de do e dos das ".Split(' ').Contains(words[1].ToLower()) ? 3 : 2;
                                            regex = new System.Text.RegularExpressions.Regex("^M{0,3}(CM|CD|D?C{0,3})(XC|XL|L?X{0,3})(IX|IV|V?I{0,3})$");
                                            // Middle words become an initial plus ".", one at a
                                            // time from the start index, and the text is measured
                                            // again after each. The last word is never reached.
                                            // Particles, words matching the pattern, words of two
                                            // letters or fewer and words already ending in "." are
                                            // left alone. For example, "João Pedro Alves Costa
                                            // Lima" gives "João Pedro A. Costa Lima" and then
                                            // "João Pedro A. C. Lima".
                                            while (width > largura && recuo < words.Length - 1)
                                            {
                                                if (!regex.IsMatch(words[recuo]) && !" da de do e dos das ".Split(' ').Contains(words[recuo].ToLower()) && words[recuo].Length > 2 && words[recuo].Substring(words[recuo].Length - 1) != ".")
                                                {
                                                    words[recuo] = words[recuo].Substring(0, 1) + ".";
                                                }
                                                recuo++;
                                                text = string.Join(" ", words);
                                                width = paint.MeasureText(text, ref rect);
                                            }
                                            // If the name still does not fit, the second word is
                                            // reduced to its initial as a last step before
                                            // characters are cut. Width is not measured again
                                            // here.
                                            if (width > largura)
                                            {
                                                if (words.Length > 1 && !regex.IsMatch(words[1]) && !" da de do e dos das ".Split(' ').Contains(words[1].ToLower()) && words[1].Length > 2 && words[1].Substring(words[1].Length - 1) != ".")
                                                {
                                                    words[1] = words[1].Substring(0, 1) + ".";
                                                    text = string.Join(" ", words);
                                                }
                                            }
                                        }
                                        else if (name == "turmacurso")
                                        {
                                            var words = text.Split();
                                            regex = new System.Text.RegularExpressions.Regex("^M{0,3}(CM|CD|D?C{0,3})(XC|XL|L?X{0,3})(IX|IV|V?I{0,3})$");
                                            int index2 = 0;
                                            // Known course words are replaced by fixed
                                            // abbreviations from the first word onward, and
                                            // particles are blanked, until the text fits or only
                                            // the last word is left. A blanked particle leaves two
                                            // spaces in the joined text.
                                            while (width > largura && index2 < words.Length - 1)
                                            {
                                                if (words[index2] == "Ensino") { words[index2] = "Ens."; }
                                                else if (words[index2] == "Fundamental") { words[index2] = "Fund."; }
                                                else if (words[index2] == "Educação") { words[index2] = "Educ."; }
                                                else if (words[index2] == "Médio") { words[index2] = "Méd."; }
                                                else if (words[index2] == "Graduação") { words[index2] = "Grad."; }
                                                else if (words[index2] == "Tecnólogo") { words[index2] = "Tec."; }
                                                else if (words[index2] == "Técnico") { words[index2] = "Téc."; }
                                                else if (words[index2] == "Bacharel") { words[index2] = "Bach."; }
                                                else if (words[index2] == "Ciências") { words[index2] = "Ciên."; }
                                                else if (words[index2] == "Engenharia") { words[index2] = "Eng."; }
                                                else if (" da de do e dos das ".Split(' ').Contains(words[index2])) { words[index2] = ""; }

                                                index2++;
                                                text = string.Join(" ", words);
                                                width = paint.MeasureText(text, ref rect);
                                            }
                                        }

                                        // Any text that still overflows, including text without a
                                        // special name, loses characters from its end until its
                                        // measured width fits the box.
                                        while (width > largura)
                                        {
                                            text = text.Remove(text.Length - 1);
                                            width = paint.MeasureText(text, ref rect);
                                        }
                                    }

                                    // Alignment shifts x inside the box: with a width of 300 and a
                                    // text width of 200, centre adds 50 and right adds 100.
                                    if (alinhamento == (int)SKTextAlign.Center)
                                    {
                                        x = x + ((largura - (int)width) / 2);
                                    }
                                    else if (alinhamento == (int)SKTextAlign.Right)
                                    {
                                        x = x + largura - (int)width;
                                    }
                                }

                                // The y value is used by DrawText as the text baseline, not as the
                                // top of the text.
                                canvas.DrawText(text, x, y, paint);
                            }
                        }
                    }
                    else if (element.Name == "rectangle")
                    {
                        int x = int.Parse(element.Attribute("x").Value.Replace("px", ""));
                        int y = int.Parse(element.Attribute("y").Value.Replace("px", ""));
                        largura = int.Parse(element.Attribute("width").Value.Replace("px", ""));
                        altura = int.Parse(element.Attribute("height").Value.Replace("px", ""));

                        UInt32 color = 0xFF000000 | Convert.ToUInt32(element.Attribute("color").Value.Replace("#", ""), 16);

                        using (var paint = new SKPaint())
                        {
                            paint.IsAntialias = true;
                            paint.Color = new SKColor(color);

                            // Rectangles are filled with the opaque colour at x,y using the item's
                            // own width and height.
                            canvas.DrawRect(x, y, largura, altura, paint);
                        }
                    }
                }

                canvas.Flush();
                // The finished surface is snapshotted and encoded. The image source reads the
                // encoded data through a lambda, so each load gets a fresh stream over the same
                // data.
                using var imagem = surface.Snapshot();
                var data = imagem.Encode();
                cartao.Source = ImageSource.FromStream(() => data.AsStream());
            }

            // On phones the card is rotated to landscape and scaled up. ScaleTo starts an
            // animation that is not awaited.
            if (Device.Idiom == TargetIdiom.Phone) {
                this.cartao.Rotation = 90;
                this.cartao.ScaleTo(1.4);
            }
        }
    }
}
