/*
 * Renders the current insured person's card from an XML layout into a bitmap and exposes it as an
 * image source that can flip between front and back. On appearing, the view model draws the card
 * if one is loaded, then shows and discards any notifications queued in a local JSON file.
 * DesenhaCarterinha walks the layout's child elements and paints images, text and rectangles onto
 * a SkiaSharp surface. It fits text into a given width by recasing names, abbreviating words and
 * finally trimming characters. Changing Frente through its generated property triggers a redraw
 * via OnFrenteChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Priratro.Models;
using PlataformaDigital.ViewModels;
using SkiaSharp;
namespace Priratro.ViewModels
{
    public partial class CarteirinhaPageViewModel : BaseViewModel
    {
        [ObservableProperty]
        private ImageSource carteirinha;

        [ObservableProperty]
        private bool frente = true;

        /// <summary>
        /// Rotacao and Escala are only written by DesenhaCarterinha: a layout wider than tall on a
        /// phone sets them to 90 and 1.68, otherwise they keep 0 and 1.2.
        /// </summary>
        [ObservableProperty]
        private double rotacao;

        [ObservableProperty]
        private double escala = 1.2;

        [ObservableProperty]
        private bool temEducacional;

        [RelayCommand]
        private async void Appearing()
        {
            TemEducacional = Global.Instituicao.TemEducacional;

            ((AppShell)Application.Current.MainPage).PreparaMenu();
            ((AppShell)Application.Current.MainPage).PaginaPrincipalCarregada = true;

            // The card is drawn only when the current insured person has card data; otherwise
            // Carteirinha keeps its previous value.
            if (Global.SeguradoCorrente.Carteirinha != null)
            {
                Carteirinha = DesenhaCarterinha();
            }

            List<Notificacao> notificacoesPendentes = [];
            string file = Path.Combine(FileSystem.AppDataDirectory, "data", "notificacoes_pendentes.json");
            if (File.Exists(file))
            {
                notificacoesPendentes = JsonConvert.DeserializeObject<List<Notificacao>>(File.ReadAllText(file));
                // The file is reset to an empty JSON list right after reading and before any
                // dialog opens, so a queued notification is not shown again when the page
                // reappears.
                File.WriteAllText(file, JsonConvert.SerializeObject(new List<Notificacao>()));
            }
            if (notificacoesPendentes.Count > 0)
            {
                foreach (Notificacao notificacao in notificacoesPendentes)
                {
                    // Dialogs are awaited one at a time, so each notification opens only after the
                    // previous one's Open task completes.
                    await PlataformaDigital.Controls.DialogoControl.Open(notificacao.Titulo, notificacao.Mensagem, false);
                }
            }
        }

        [RelayCommand]
        private void TrocarLado()
        {
            Frente = !Frente;
        }

        /// <summary>
        /// Called by the generated Frente setter when the value changes, so TrocarLado redraws the
        /// other side; the field initializer's true does not trigger it.
        /// </summary>
        partial void OnFrenteChanged(bool value)
        {
            Carteirinha = DesenhaCarterinha();
        }

        /// <summary>
        /// The root's width and height attributes size the surface, and each child is painted at
        /// absolute pixel coordinates. Numeric attributes must be whole numbers, optionally ending
        /// in "px", since only that suffix is stripped before int.Parse.
        /// </summary>
        private ImageSource DesenhaCarterinha()
        {
            XElement xml = XElement.Parse(Frente ? Global.SeguradoCorrente.Carteirinha.Frente : Global.SeguradoCorrente.Carteirinha.Verso);
            int width = int.Parse(xml.Attribute("width").Value.Replace("px", ""));
            int height = int.Parse(xml.Attribute("height").Value.Replace("px", ""));
            if (DeviceInfo.Idiom == DeviceIdiom.Phone && width > height)
            {
                Rotacao = 90;
                Escala = 1.68;
            }
            using (SKSurface surface = SKSurface.Create(new SKImageInfo(width, height)))
            {
                var canvas = surface.Canvas;
                canvas.Clear(SKColors.White);

                var allel = xml.Elements();
                // Elements are visited from last to first, so the first element in the XML is
                // painted last and ends up on top.
                for (int x=allel.Count()-1; x>= 0; x--)
                {
                    XElement element = allel.ElementAt(x);
                    if (element.Name == "image")
                    {
                        int x1 = int.Parse(element.Attribute("x").Value.Replace("px", ""));
                        int y1 = int.Parse(element.Attribute("y").Value.Replace("px", ""));
                        // Width and height are reused for the element's own size; the surface was
                        // already created from the root values, so the canvas is unaffected.
                        width = int.Parse(element.Attribute("width").Value.Replace("px", ""));
                        height = int.Parse(element.Attribute("height").Value.Replace("px", ""));
                        string source = element.Attribute("source").Value;
                        // An empty source skips the image. Otherwise the base64 data is decoded,
                        // stretched to exactly the element's width and height, and drawn with its
                        // top-left corner at x, y.
                        if (!string.IsNullOrEmpty(source))
                        {
                            using MemoryStream imgStream = new(Convert.FromBase64String(source));
                            using SKBitmap decoded = SKBitmap.Decode(imgStream);
                            using SKBitmap img = decoded.Resize(new SKSizeI(width, height), SKFilterQuality.High);
                            canvas.DrawBitmap(img, x1, y1);
                            canvas.Flush();
                        }
                    }
                    else if (element.Name == "text")
                    {
                        int x1 = int.Parse(element.Attribute("x").Value.Replace("px", ""));
                        int y1 = int.Parse(element.Attribute("y").Value.Replace("px", ""));
                        // Without a width attribute, width is 0, which disables both fitting and
                        // alignment below, so the text is drawn unconstrained from x.
                        if (element.Attribute("width") != null)
                        {
                            width = int.Parse(element.Attribute("width").Value.Replace("px", ""));
                        }
                        else
                        {
                            width = 0;
                        }
                        // 1 is left (also used for any unrecognised value), 2 center, 3 right.
                        int align = 1;
                        if (element.Attribute("text-align") != null)
                        {
                            if (element.Attribute("text-align").Value == "center")
                            {
                                align = 2;
                            }
                            else if (element.Attribute("text-align").Value == "right")
                            {
                                align = 3;
                            }
                        }
                        string value = element.Attribute("value").Value.Trim();
                        Regex rex = new(@"[ ]{2,}", RegexOptions.None);
                        // Runs of two or more spaces are collapsed to one, so later splits on ' '
                        // yield no empty words from doubled spaces.
                        value = rex.Replace(value, " ");
                        float fontsize;
                        // Point sizes are multiplied by 4.2, e.g. "10pt" becomes 42; anything else
                        // is read as pixels. Both are parsed with the invariant culture, so the
                        // decimal separator is '.'.
                        if (element.Attribute("font-size").Value.Contains("pt"))
                        {
                            fontsize = float.Parse(element.Attribute("font-size").Value.Replace("pt", ""), System.Globalization.CultureInfo.InvariantCulture) * 4.2f;
                        }
                        else
                        {
                            fontsize = float.Parse(element.Attribute("font-size").Value.Replace("px", ""), System.Globalization.CultureInfo.InvariantCulture);
                        }
                        string fontfamily = element.Attribute("font-family").Value;
                        // ORing with 0xff000000 forces full opacity, e.g. "#1A2B3C" becomes
                        // 0xFF1A2B3C.
                        uint cor = 0xff000000 | Convert.ToUInt32(element.Attribute("color").Value.Replace("#", ""), 16);
                        Stream fontfile = null;
                        // Font lookup order: a font embedded with the card whose family matches
                        // case-insensitively, then a packaged file named after the family plus
                        // ".ttf". If opening that throws, a packaged OpenSans file is used
                        // instead, chosen by whether the family name contains "bold". The async
                        // opens are blocked on with .Result.
                        Fonte fonte = Global.SeguradoCorrente.Carteirinha.Fontes?.FirstOrDefault(b => b.Familia.ToLower() == fontfamily.ToLower());
                        if (fonte != null)
                        {
                            fontfile = new MemoryStream(Convert.FromBase64String(fonte.Dados));
                        }
                        if (fontfile == null)
                        {
                            try
                            {
                                fontfile = FileSystem.OpenAppPackageFileAsync(fontfamily + ".ttf").Result;
                            }
                            catch
                            {
                                if (fontfamily.ToLower().Contains("bold"))
                                {
                                    fontfile = FileSystem.OpenAppPackageFileAsync("OpenSans-Semibold.ttf").Result;
                                }
                                else
                                {
                                    fontfile = FileSystem.OpenAppPackageFileAsync("OpenSans-Regular.ttf").Result;
                                }
                            }
                        }
                        using SKPaint text = new();
                        using SKTypeface typeface = SKTypeface.FromStream(fontfile);
                        string elname = element.Attribute("name")?.Value;
                        // Person and course names are re-cased: spaces next to an apostrophe or
                        // acute accent are removed, the text is lowercased, and each word is
                        // capitalised unless it is a particle. Example: "JOAO D' AVILA DOS SANTOS
                        // II" becomes "Joao D'Avila dos Santos II".
                        if (elname == "nome" || elname == "pai" || elname == "mae" || elname == "turmacurso")
                        {
                            rex = new(@"[ ](['´])", RegexOptions.None);
                            value = rex.Replace(value, "$1");
                            rex = new(@"(['´])[ ]", RegexOptions.None);
                            value = rex.Replace(value, "$1");
                            string[] partes = value.ToLower().Split(' ');
                            for (int i = 0; i < partes.Length; i++)
                            {
                                // Words matching the Roman-numeral pattern when uppercased are
                                // uppercased and skip the other rules, e.g. "ii" becomes "II".
                                rex = new(@"^M{0,3}(CM|CD|D?C{0,3})(XC|XL|L?X{0,3})(IX|IV|V?I{0,3})$");
                                if (rex.IsMatch(partes[i].ToUpper()))
                                {
                                    partes[i] = partes[i].ToUpper();
                                    continue;
                                }
                                if (" da de do e dos das ".Split(' ').Contains(partes[i]))
                                {
                                    continue;
                                }
                                // After the first letter is capitalised, the word is split on
                                // straight apostrophes (not the acute accent) so each piece is
                                // capitalised too. An empty piece, as in "d'", makes Substring
                                // throw and is left as is by the empty catch.
                                string[] partes2 = (partes[i].Substring(0, 1).ToUpper() + partes[i].Substring(1)).Split('\'');
                                for (int j = 0; j < partes2.Length; j++)
                                {
                                    try
                                    {
                                        partes2[j] = partes2[j].Substring(0, 1).ToUpper() + partes2[j].Substring(1);
                                    }
                                    catch
                                    {
                                    }
                                }
                                partes[i] = string.Join("'", partes2);
                            }
                            value = string.Join(" ", partes);
                        }
                        text.TextSize = fontsize;
                        text.IsAntialias = true;
                        text.Color = new SKColor(cor);
                        text.Typeface = typeface;
                        // MeasureText returns the advance width of the string in pixels for this
                        // paint, which is compared against the element's width.
                        if (width > 0)
                        {
                            SKRect medida = SKRect.Empty;
                            float tamanho = text.MeasureText(value, ref medida);
                            if (tamanho > width)
                            {
                                //### Ajusta a medida do nome
                                if (elname == "nome" || elname == "pai" || elname == "mae")
                                {
                                    string[] partes = value.Split(' ');
                                    // Abbreviation starts at the third word, or at the fourth when
                                    // the second is a particle such as "da". The first and the
                                    // last word are never shortened here, and a single word is
                                    // left to the fallback below.
                                    int i = partes.Length > 1 && " da de do e dos das ".Split(' ').Contains(partes[1].ToLower()) ? 3 : 2;
                                    rex = new(@"^M{0,3}(CM|CD|D?C{0,3})(XC|XL|L?X{0,3})(IX|IV|V?I{0,3})$");
                                    // Shortens one eligible word to its initial per step,
                                    // remeasuring each time, until the text fits or the last word
                                    // is reached. Roman numerals, particles, words of two
                                    // characters or fewer and words already ending in "." are
                                    // skipped. Example, if still too wide: "Maria Aparecida da
                                    // Silva Souza" starts at "da", skips it, turns "Silva" into
                                    // "S." and stops before "Souza".
                                    while (tamanho > width && i < partes.Length - 1)
                                    {
                                        if (!rex.IsMatch(partes[i]) && !" da de do e dos das ".Split(' ').Contains(partes[i].ToLower()) && partes[i].Length > 2 && partes[i].Substring(partes[i].Length - 1) != ".")
                                        {
                                            partes[i] = partes[i].Substring(0, 1) + ".";
                                        }
                                        i++;
                                        value = string.Join(" ", partes);
                                        tamanho = text.MeasureText(value, ref medida);
                                    }
                                    // As a last name step, the second word is shortened under the
                                    // same rules, e.g. "Aparecida" becomes "A.".
                                    if (tamanho > width && partes.Length > 1 && !rex.IsMatch(partes[1]) && !" da de do e dos das ".Split(' ').Contains(partes[1].ToLower()) && partes[1].Length > 2 && partes[1].Substring(partes[1].Length-1) != ".")
                                    {
                                        partes[1] = partes[1].Substring(0, 1) + ".";
                                        value = string.Join(" ", partes);
                                        tamanho = text.MeasureText(value, ref medida);
                                    }
                                }
                                //### Ajusta o nome do treinamento
                                else if (elname == "turmacurso")
                                {
                                    // Course names are shortened from the first word on, replacing
                                    // known words (case-sensitive) with abbreviations and blanking
                                    // particles, remeasuring after each step; the last word is
                                    // never touched. A blanked particle leaves two spaces, e.g.
                                    // "Ensino Médio da Rede" can become "Ens. Méd.  Rede".
                                    string[] partes = value.Split(' ');
                                    int i = 0;
                                    rex = new(@"^M{0,3}(CM|CD|D?C{0,3})(XC|XL|L?X{0,3})(IX|IV|V?I{0,3})$");
                                    while (tamanho > width && i < partes.Length - 1)
                                    {
                                        if (partes[i] == "Ensino")
                                        {
                                            partes[i] = "Ens.";
                                        }
                                        else if (partes[i] == "Fundamental")
                                        {
                                            partes[i] = "Fund.";
                                        }
                                        else if (partes[i] == "Educação")
                                        {
                                            partes[i] = "Educ.";
                                        }
                                        else if (partes[i] == "Médio")
                                        {
                                            partes[i] = "Méd.";
                                        }
                                        else if (partes[i] == "Graduação")
                                        {
                                            partes[i] = "Grad.";
                                        }
                                        else if (partes[i] == "Tecnólogo")
                                        {
                                            partes[i] = "Tec.";
                                        }
                                        else if (partes[i] == "Técnico")
                                        {
                                            partes[i] = "Téc.";
                                        }
                                        else if (partes[i] == "Bacharel")
                                        {
                                            partes[i] = "Bach.";
                                        }
                                        else if (partes[i] == "Ciências")
                                        {
                                            partes[i] = "Ciên.";
                                        }
                                        else if (partes[i] == "Engenharia")
                                        {
                                            partes[i] = "Eng.";
                                        }
                                        else if (" da de do e dos das ".Split(' ').Contains(partes[i]))
                                        {
                                            partes[i] = "";
                                        }
                                        i++;
                                        value = string.Join(" ", partes);
                                        tamanho = text.MeasureText(value, ref medida);
                                    }
                                }
                                // Applies to any text still too wide, whatever its element name:
                                // characters are dropped from the end one at a time until the
                                // measured width fits.
                                while (tamanho > width)
                                {
                                    value = value.Remove(value.Length - 1);
                                    tamanho = text.MeasureText(value, ref medida);
                                }
                            }
                            // The leftover space uses the truncated measured width: with width 200
                            // and a measured 150.7, the offset is 25 when centered and 50 when
                            // right-aligned.
                            if (align == 2)
                            {
                                x1 += (width - (int)tamanho) / 2;
                            }
                            else if (align == 3)
                            {
                                x1 += width - (int)tamanho;
                            }
                        }
                        // DrawText treats y as the text baseline, whereas images and rectangles
                        // use y as their top edge.
                        canvas.DrawText(value, x1, y1, text);
                    }
                    else if (element.Name == "rectangle")
                    {
                        int x1 = int.Parse(element.Attribute("x").Value.Replace("px", ""));
                        int y1 = int.Parse(element.Attribute("y").Value.Replace("px", ""));
                        width = int.Parse(element.Attribute("width").Value.Replace("px", ""));
                        height = int.Parse(element.Attribute("height").Value.Replace("px", ""));
                        uint cor = 0xff000000 | Convert.ToUInt32(element.Attribute("color").Value.Replace("#", ""), 16);
                        using SKPaint rect = new();
                        rect.IsAntialias = true;
                        rect.Color = new SKColor(cor);
                        // This overload takes x, y, width and height rather than two corners, and
                        // fills with the paint's default style.
                        canvas.DrawRect(x1, y1, width, height, rect);
                    }
                }
                canvas.Flush();
                using SKImage snapshot = surface.Snapshot();
                // Encode without arguments produces PNG data.
                SKData data = snapshot.Encode();
                // Each call opens a new stream over the same data, so the image can be loaded again.
                return ImageSource.FromStream(() => data.AsStream());
            }
        }
    }
}
