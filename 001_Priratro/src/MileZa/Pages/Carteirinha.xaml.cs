/*
 * Shows a student ID card as an image that flips between front and back when tapped. The card
 * comes from the settings when a fixed code is set, or else from the stored Aluno row of the
 * selected student. Each side is either base64 image bytes or an XML layout that DesenhaCarterinha
 * draws with SkiaSharp. ExibeCarteirinha shows the front when the page is built, and OnCardTapped
 * toggles the shared frente flag and shows the other side. On phones, any base64 side, or any XML
 * side that is not taller than wide, is rotated 90 degrees and scaled by 1.4.
 */
using MileZa.Models;

using Rg.Plugins.Popup.Extensions;

using SkiaSharp;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Device = Xamarin.Forms.Device;

namespace MileZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Carteirinha : ContentPage
    {
        /// <summary>
        /// True while the front side is shown. Only OnCardTapped toggles it, and the label that
        /// marks the back is driven from it.
        /// </summary>
        bool frente = true;

        public Carteirinha()
        {
            InitializeComponent();

            ExibeCarteirinha();
        }

        /// <summary>
        /// Always shows the front, since frente starts true and nothing here changes it. When
        /// neither source has front content, it shows the message panel instead of a card.
        /// </summary>
        public void ExibeCarteirinha()
        {
            // The work is queued to the main thread because it sets view properties.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // A non-empty fixed code makes the settings the source of both sides, and the
                // database is not read.
                if (!String.IsNullOrEmpty(Setting.Current.CodigoFixo))
                {
                    string conteudo = Setting.Current.FrenteCarteirinha;
                    Boolean paisagem = false;

                    // Only content that begins with an XML declaration is treated as a layout.
                    // Anything else goes to the base64 branch.
                    if (conteudo.StartsWith("<?xml"))
                    {
                        XElement desenho = XElement.Parse(conteudo);
                        Int32 cortex = Int32.Parse(desenho.Attribute("width").Value.Replace("px", ""));
                        Int32 cortey = Int32.Parse(desenho.Attribute("height").Value.Replace("px", ""));

                        // The width and height come from the root element, so "300px" by "500px"
                        // gives true (taller than wide). For base64 content the flag stays false.
                        paisagem = cortex < cortey;

                        cartao.Source = DesenhaCarterinha(conteudo);
                    }
                    else
                    {
                        // The factory opens a new stream over the decoded bytes each time the
                        // image needs to load.
                        cartao.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(conteudo)));
                    }

                    // With 300 by 500 nothing turns. With 500 by 300, or with any base64 image,
                    // the card is turned sideways and enlarged to fill a phone screen.
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        if (paisagem == false)
                        {
                            cartao.Rotation = 90;
                            cartao.ScaleTo(1.4);
                        }
                    }

                    // Hiding the message panel marks that a card is on screen, which OnAppearing
                    // and OnCardTapped both check.
                    stkMensagem.IsVisible = false;
                    lblMensagemVerso.IsVisible = frente == false;

                    return;
                }

                // First throws if no Aluno has the selected ID, so a student must be selected
                // before this page opens.
                var conf = Database.Connection.Table<Aluno>().Where(_ => _.ID == Setting.Current.IdAlunoSelecionado).First();

                if (!string.IsNullOrEmpty(conf.FrenteCarteirinha))
                {
                    string conteudo = conf.FrenteCarteirinha;
                    Boolean paisagem = false;

                    if (conteudo.StartsWith("<?xml"))
                    {
                        XElement desenho = XElement.Parse(conteudo);
                        Int32 cortex = Int32.Parse(desenho.Attribute("width").Value.Replace("px", ""));
                        Int32 cortey = Int32.Parse(desenho.Attribute("height").Value.Replace("px", ""));

                        paisagem = cortex < cortey;

                        cartao.Source = DesenhaCarterinha(conteudo);
                    }
                    else
                    {
                        cartao.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(conteudo)));
                    }

                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        if (paisagem == false)
                        {
                            cartao.Rotation = 90;
                            cartao.ScaleTo(1.4);
                        }
                    }

                    stkMensagem.IsVisible = false;
                    lblMensagemVerso.IsVisible = frente == false;
                }
                else
                {
                    // With no front stored, the message panel takes the card's place and taps do
                    // nothing.
                    stkMensagem.IsVisible = true;
                    lblMensagemVerso.IsVisible = false;
                }
            });
        }

        /// <summary>
        /// Shows the usage hint only once across runs, by keeping a flag in the settings. It shows
        /// only when a card is being displayed.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (!this.stkMensagem.IsVisible && !Setting.Current.ExibiuMensagemCarteirinha)
            {
                Setting.Current.ExibiuMensagemCarteirinha = true;

                CrossMessage.Current.LongAlert("Toque na carteirinha para alternar entre frente e verso ou deslize para a direita para acessar o menu.");
            }
        }

        /// <summary>
        /// Flips the side and redraws it from the same source ExibeCarteirinha used: the settings
        /// when a fixed code is set, else the selected student's row.
        /// </summary>
        void OnCardTapped(Object sender, EventArgs args)
        {
            if (!String.IsNullOrEmpty(Setting.Current.CodigoFixo))
            {
                // The flag is toggled before the content is chosen, so the first tap shows the
                // back.
                frente = !frente;
                lblMensagemVerso.IsVisible = frente == false;

                // The back comes from VersoCarteirinha and goes through the same XML or base64
                // handling and the same phone rotation as the front.
                string conteudo = frente ? Setting.Current.FrenteCarteirinha : Setting.Current.VersoCarteirinha;
                Boolean paisagem = false;

                if (conteudo.StartsWith("<?xml"))
                {
                    XElement desenho = XElement.Parse(conteudo);
                    Int32 cortex = Int32.Parse(desenho.Attribute("width").Value.Replace("px", ""));
                    Int32 cortey = Int32.Parse(desenho.Attribute("height").Value.Replace("px", ""));

                    paisagem = cortex < cortey;

                    cartao.Source = DesenhaCarterinha(conteudo);
                }
                else
                {
                    cartao.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(conteudo)));
                }

                if (Device.Idiom == TargetIdiom.Phone)
                {
                    if (paisagem == false)
                    {
                        cartao.Rotation = 90;
                        cartao.ScaleTo(1.4);
                    }
                }
            }
            else
            {
                // Taps are ignored while the message panel shows, meaning the student has no front
                // stored.
                if (stkMensagem.IsVisible == false)
                {
                    frente = !frente;
                    lblMensagemVerso.IsVisible = frente == false;

                    // The row is read again on each tap, so it reflects the database at the moment
                    // of the tap.
                    var conf = Database.Connection.Table<Aluno>().Where(_ => _.ID == Setting.Current.IdAlunoSelecionado).First();

                    string conteudo = frente ? conf.FrenteCarteirinha : conf.VersoCarteirinha;
                    Boolean paisagem = false;

                    if (conteudo.StartsWith("<?xml"))
                    {
                        XElement desenho = XElement.Parse(conteudo);
                        Int32 cortex = Int32.Parse(desenho.Attribute("width").Value.Replace("px", ""));
                        Int32 cortey = Int32.Parse(desenho.Attribute("height").Value.Replace("px", ""));

                        paisagem = cortex < cortey;

                        cartao.Source = DesenhaCarterinha(conteudo);
                    }
                    else
                    {
                        cartao.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(conteudo)));
                    }

                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        if (paisagem == false)
                        {
                            cartao.Rotation = 90;
                            cartao.ScaleTo(1.4);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws an XML card layout to a bitmap of the root's width and height in pixels. Each
        /// child element is an image, text or rectangle with pixel attributes, and any other
        /// element name is skipped. Attribute values are parsed as whole numbers after stripping
        /// "px", so a missing or decimal value throws.
        /// </summary>
        ImageSource DesenhaCarterinha(string xml)
        {
            XElement desenho = XElement.Parse(xml);

            Int32 largura = Int32.Parse(desenho.Attribute("width").Value.Replace("px", ""));
            Int32 altura = Int32.Parse(desenho.Attribute("height").Value.Replace("px", ""));

            using (SKSurface surface = SKSurface.Create(new SKImageInfo(largura, altura)))
            {
                var canvas = surface.Canvas;

                // The white fill is the background for any area that no element covers.
                canvas.Clear(SKColors.White);

                var items = desenho.Elements();

                // Children are drawn from last to first, so an element listed earlier is painted
                // later and lands on top of those after it.
                for (Int32 i = items.Count() - 1; i >= 0; i--)
                {
                    var item = items.ElementAt(i);

                    switch (item.Name.ToString())
                    {
                        case "image":

                            // Position and size are in canvas pixels. The embedded picture is
                            // stretched to exactly this width and height.
                            Int32 i2x = Int32.Parse(item.Attribute("x").Value.Replace("px", ""));
                            Int32 i2y = Int32.Parse(item.Attribute("y").Value.Replace("px", ""));
                            Int32 i2width = Int32.Parse(item.Attribute("width").Value.Replace("px", ""));
                            Int32 i2height = Int32.Parse(item.Attribute("height").Value.Replace("px", ""));
                            String imagem = item.Attribute("source").Value;

                            // An empty source skips the element, leaving whatever was drawn below
                            // it visible.
                            if (!String.IsNullOrEmpty(imagem))
                            {
                                using MemoryStream fonte = new MemoryStream(Convert.FromBase64String(imagem));
                                using SKBitmap original = SKBitmap.Decode(fonte);
                                using SKBitmap bitmap = original.Resize(new SKSizeI(i2width, i2height), SKFilterQuality.High);

                                // The bitmap's top-left corner is placed at x, y.
                                canvas.DrawBitmap(bitmap, i2x, i2y);
                                canvas.Flush();
                            }

                            break;

                        case "text":

                            // For DrawText, y is the text baseline, not the top of the text box.
                            Int32 t3x = Int32.Parse(item.Attribute("x").Value.Replace("px", ""));
                            Int32 t3y = Int32.Parse(item.Attribute("y").Value.Replace("px", ""));

                            // A width of 0 (absent) turns off both fitting and alignment, and the
                            // text is drawn from x with no limit.
                            Int32 t3width = 0;
                            if (item.Attribute("width") != null)
                            {
                                t3width = Int32.Parse(item.Attribute("width").Value.Replace("px", ""));
                            }

                            // 1 is left, 2 is center and 3 is right. Any other text-align value
                            // keeps left.
                            Int32 t3align = 1;
                            if (item.Attribute("text-align") != null)
                            {
                                if (item.Attribute("text-align").Value == "center")
                                {
                                    t3align = 2;
                                }
                                else if (item.Attribute("text-align").Value == "right")
                                {
                                    t3align = 3;
                                }
                            }

                            String t3texto = item.Attribute("value").Value.Trim();

                            // Runs of two or more spaces become one, so later word splits give no
                            // empty words from doubled spaces.
                            Regex regex = new Regex("[ ]{2,}", RegexOptions.None);
                            t3texto = regex.Replace(t3texto, " ");

                            Single t3fontsize = 0f;

                            // Point sizes are scaled by 4.2, so "10pt" gives a text size of 42.
                            // Other values are read as pixels, so "18px" gives 18. The invariant
                            // culture makes "10.5" parse the same on any device locale.
                            if (item.Attribute("font-size").Value.Contains("pt"))
                            {
                                t3fontsize = Single.Parse(item.Attribute("font-size").Value.Replace("pt", ""), CultureInfo.InvariantCulture) * 4.2f;
                            }
                            else
                            {
                                t3fontsize = Single.Parse(item.Attribute("font-size").Value.Replace("px", ""), CultureInfo.InvariantCulture);
                            }

                            String t3fontfamily = item.Attribute("font-family").Value;
                            // The hex color has its alpha forced to opaque, so "#336699" becomes
                            // 0xff336699.
                            UInt32 t3color = 0xff000000 | Convert.ToUInt32(item.Attribute("color").Value.Replace("#", ""), 16);

                            // The font family names a .ttf file embedded in this assembly, such as
                            // "Arial" becoming MileZa.Resources.Fonts.Arial.ttf.
                            Stream t3ofont = Assembly.GetExecutingAssembly().GetManifestResourceStream("MileZa.Resources.Fonts." + t3fontfamily + ".ttf");

                            using (SKPaint font = new SKPaint())
                            {
                                using (SKTypeface type = SKTypeface.FromStream(t3ofont))
                                {
                                    font.TextSize = t3fontsize;
                                    font.IsAntialias = true;
                                    font.Color = new SKColor(t3color);
                                    font.Typeface = type;

                                    // The optional name attribute says which field the text holds,
                                    // and it picks the capitalizing and shortening rules below.
                                    String nome = item.Attribute("name")?.Value;

                                    // Person names and the class/course text are recased to title
                                    // case, with connectives kept in lower case and Roman numerals
                                    // in upper case.
                                    if (nome == "nome" || nome == "pai" || nome == "mae" || nome == "turmacurso")
                                    {
                                        // These two passes remove spaces on either side of an
                                        // apostrophe or acute accent, so "D ' Avila" becomes
                                        // "D'avila" before recasing.
                                        regex = new Regex("[ ]([´'])", RegexOptions.None);
                                        t3texto = regex.Replace(t3texto, "$1");

                                        regex = new Regex("([´'])[ ]", RegexOptions.None);
                                        t3texto = regex.Replace(t3texto, "$1");

                                        // The whole text is lowercased first, so "JOAO DA SILVA
                                        // II" ends up as "Joao da Silva II".
                                        String[] palavras = t3texto.ToLower().Split();

                                        for (Int32 j = 0; j < palavras.Length; j++)
                                        {
                                            // The pattern also matches an empty word and any
                                            // letters in valid numeral order, so words such as
                                            // "di" or "mix" come out upper case.
                                            regex = new Regex("^M{0,3}(CM|CD|D?C{0,3})(XC|XL|L?X{0,3})(IX|IV|V?I{0,3})$");
                                            if (regex.IsMatch(palavras[j].ToUpper()))
                                            {
                                                palavras[j] = palavras[j].ToUpper();
                                            }
                                            else if (!" da de do e dos das ".Split(' ').Contains(palavras[j]))
                                            {
                                                // Only the first letter is raised. The rest stays
                                                // lowercase from the earlier ToLower.
                                                palavras[j] = palavras[j].Substring(0, 1).ToUpper() + palavras[j].Substring(1);
                                            }
                                        }

                                        t3texto = String.Join(" ", palavras);
                                    }

                                    // Fitting is tried only when the text is wider than the given
                                    // width. Names shorten their middle words first, course text
                                    // gets known abbreviations, and then any text is cut one
                                    // character at a time from the end.
                                    if (t3width > 0)
                                    {
                                        Single medida = font.MeasureText(t3texto);

                                        if (medida > t3width)
                                        {
                                            SKRect outBounds = SKRect.Empty;

                                            //REDUZ OS NOMES INTERMEDIÁRIOS
                                            if (nome == "nome" || nome == "pai" || nome == "mae")
                                            {
                                                //Pulando do primeiro nome....
                                                String[] partes = t3texto.Split();
                                                // Index of the next word to shorten. The first name
                                                // is never shortened here, nor is the second word.
                                                // When the second word is a connective, the third is
                                                // skipped as well.
                                                Int32 i3;

                                                //Troca os nomes inter
                                                i3 = partes.Length > 1 && " da de do e dos das ".Split(' ').Contains(partes[1].ToLower()) ? 3 : 2;

                                                // The test runs on the recased words, so numerals,
                                                // already upper case, are kept whole.
                                                regex = new Regex("^M{0,3}(CM|CD|D?C{0,3})(XC|XL|L?X{0,3})(IX|IV|V?I{0,3})$");

                                                //Até o ultimo nome
                                                while (medida > t3width && i3 < partes.Length - 1)
                                                {
                                                    // Words are shortened from left to right, one at a
                                                    // time, and only until the text fits. The last word
                                                    // is never touched. Connectives, numerals, words of
                                                    // two letters or fewer, and words that already end
                                                    // in a period are skipped. For "Maria Aparecida
                                                    // Souza Lima Santos", Souza and then Lima become S.
                                                    // and L.
                                                    if (!regex.IsMatch(partes[i3]) && !" da de do e dos das ".Split(' ').Contains(partes[i3].ToLower()) && partes[i3].Length > 2 && partes[i3].Substring(partes[i3].Length - 1) != ".")
                                                    {
                                                        partes[i3] = partes[i3].Substring(0, 1) + ".";
                                                    }

                                                    i3++;
                                                    t3texto = String.Join(" ", partes);
                                                    medida = font.MeasureText(t3texto);
                                                }

                                                // Only when all middle words are done and the text
                                                // still overflows is the second word shortened, so
                                                // the example above becomes "Maria A. S. L. Santos".
                                                if (medida > t3width)
                                                {
                                                    if (partes.Length > 1 && !regex.IsMatch(partes[1]) && !" da de do e dos das ".Split(' ').Contains(partes[1].ToLower()) && partes[1].Length > 2 && partes[1].Substring(partes[1].Length - 1) != ".")
                                                    {
                                                        partes[1] = partes[1].Substring(0, 1) + ".";
                                                        t3texto = String.Join(" ", partes);
                                                    }
                                                }
                                            }
                                            else if (nome == "turmacurso")
                                            {
                                                // Course words are replaced in order, and the text
                                                // is measured again after each one. Replacing stops
                                                // as soon as it fits, and the last word is left
                                                // unchanged.
                                                String[] partes = t3texto.Split();

                                                regex = new Regex("^M{0,3}(CM|CD|D?C{0,3})(XC|XL|L?X{0,3})(IX|IV|V?I{0,3})$");

                                                //Até o ultimo nome
                                                for (Int32 j3 = 0; j3 < partes.Length - 1; j3++)
                                                {
                                                    if (partes[j3] == "Ensino")
                                                    {
                                                        partes[j3] = "Ens.";
                                                    }
                                                    else if (partes[j3] == "Fundamental")
                                                    {
                                                        partes[j3] = "Fund.";
                                                    }
                                                    else if (partes[j3] == "Educação")
                                                    {
                                                        partes[j3] = "Educ.";
                                                    }
                                                    else if (partes[j3] == "Médio")
                                                    {
                                                        partes[j3] = "Méd.";
                                                    }
                                                    else if (partes[j3] == "Graduação")
                                                    {
                                                        partes[j3] = "Grad.";
                                                    }
                                                    else if (partes[j3] == "Tecnólogo")
                                                    {
                                                        partes[j3] = "Tec.";
                                                    }
                                                    else if (partes[j3] == "Técnico")
                                                    {
                                                        partes[j3] = "Téc.";
                                                    }
                                                    else if (partes[j3] == "Bacharel")
                                                    {
                                                        partes[j3] = "Bach.";
                                                    }
                                                    else if (partes[j3] == "Ciências")
                                                    {
                                                        partes[j3] = "Ciên.";
                                                    }
                                                    else if (partes[j3] == "Engenharia")
                                                    {
                                                        partes[j3] = "Eng.";
                                                    }
                                                    else if (" da de do e dos das ".Split(' ').Contains(partes[j3]))
                                                    {
                                                        // A removed connective leaves an empty entry, so the
                                                        // joined text keeps two spaces where it was.
                                                        partes[j3] = "";
                                                    }

                                                    t3texto = String.Join(" ", partes);
                                                    medida = font.MeasureText(t3texto);

                                                    if (medida <= t3width)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }

                                            // The last resort drops trailing characters until the
                                            // measured width fits. It ends at the latest with an
                                            // empty string, which measures zero.
                                            while (medida > t3width)
                                            {
                                                t3texto = t3texto.Remove(t3texto.Length - 1);
                                                medida = font.MeasureText(t3texto);
                                            }
                                        }

                                        // Alignment uses the final measured width, cut to a whole
                                        // number. With a width of 200 and text of 150, center adds
                                        // 25 to x and right adds 50.
                                        if (t3align == 2)
                                        {
                                            t3x = t3x + ((t3width - (Int32)medida) / 2);
                                        }
                                        else if (t3align == 3)
                                        {
                                            t3x = t3x + (t3width - (Int32)medida);
                                        }
                                    }

                                    canvas.DrawText(t3texto, t3x, t3y, font);
                                }
                            }

                            break;

                        case "rectangle":

                            // Rectangles use top-left x, y plus width and height. They are filled,
                            // since the paint keeps its default style.
                            Int32 rx = Int32.Parse(item.Attribute("x").Value.Replace("px", ""));
                            Int32 ry = Int32.Parse(item.Attribute("y").Value.Replace("px", ""));
                            Int32 rwidth = Int32.Parse(item.Attribute("width").Value.Replace("px", ""));
                            Int32 rheight = Int32.Parse(item.Attribute("height").Value.Replace("px", ""));
                            // Alpha is forced to opaque in the same way as for text colors.
                            UInt32 rcolor = 0xff000000 | Convert.ToUInt32(item.Attribute("color").Value.Replace("#", ""), 16);

                            using (SKPaint paint = new SKPaint())
                            {
                                paint.IsAntialias = true;
                                paint.Color = new SKColor(rcolor);

                                canvas.DrawRect(rx, ry, rwidth, rheight, paint);
                            }

                            break;
                    }
                }

                canvas.Flush();

                // The surface contents are frozen and encoded once. The encoded data outlives the
                // surface, which is disposed when this block exits.
                using var image = surface.Snapshot();
                var data = image.Encode();
                // A new stream over the same data on each call, so the image can be loaded again.
                return ImageSource.FromStream(() => data.AsStream());
            }
        }
    }
}
