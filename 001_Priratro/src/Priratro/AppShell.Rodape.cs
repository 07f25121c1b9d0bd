/*
 * Builds the flyout footer: a heading, a row of tappable icons wired to the shell's browser
 * handlers, a version line and two logo images. Every text colour comes from MenuTextoLight and
 * MenuTextoDark and switches with the app theme. The version span binds to Versao, which
 * PreparaMenu fills. Until then the line shows only the label and the fixed suffix.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Priratro.ViewModels;
using Priratro.Pages;


namespace Priratro;

public partial class AppShell : Shell
{
    private StackLayout CriarRodapeMenu()
    {
        var rodape = new StackLayout
        {
            VerticalOptions = LayoutOptions.EndAndExpand,
            Spacing = 10d,
            Margin = new Thickness(0d, 0d, 0d, 40d)
        };

        var tituloRedes = new Label
        {
            StyleClass = new List<string> { "MenuRodapeTexto" },
            Text = "Nossas Redes",
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            Margin = new Thickness(0d, 10d, 0d, 0d),
            FontAttributes = FontAttributes.Bold
        };
        rodape.Children.Add(tituloRedes);

        // The icons are Labels drawn in the icon fonts registered in MauiProgram, each 60 units
        // wide, placed side by side.
        var redes = new StackLayout
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            Orientation = StackOrientation.Horizontal
        };
        redes.Children.Add(CriarIconeRede("\uF16D", "Font Awesome Brands", AbrirInstagram));
        redes.Children.Add(CriarIconeRede("\uF082", "Font Awesome Brands", AbrirFacebook));
        redes.Children.Add(CriarIconeRede("\uF0AC", "Font Awesome Regular", AbrirSite));
        rodape.Children.Add(redes);

        var versao = new Label
        {
            StyleClass = new List<string> { "MenuRodapeTexto" },
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            Margin = new Thickness(0d, 10d, 0d, 0d)
        };

        // The version line is one Label built from three spans. Only the middle span is bound, so
        // the fixed text around it never changes.
        var textoVersao = new FormattedString();

        var rotuloVersao = new Span { Text = "Versão: " };
        AplicarCorMenu(rotuloVersao, Span.TextColorProperty);
        textoVersao.Spans.Add(rotuloVersao);

        var numeroVersao = new Span();
        numeroVersao.SetBinding(Span.TextProperty, "Versao");
        AplicarCorMenu(numeroVersao, Span.TextColorProperty);
        textoVersao.Spans.Add(numeroVersao);

        var ano = new Span { Text = " - 2026" };
        AplicarCorMenu(ano, Span.TextColorProperty);
        textoVersao.Spans.Add(ano);

        versao.FormattedText = textoVersao;
        rodape.Children.Add(versao);

        rodape.Children.Add(new Image
        {
            Source = ImageSource.FromFile("logo_priratro.png"),
            WidthRequest = 80d,
            HorizontalOptions = LayoutOptions.CenterAndExpand
        });

        rodape.Children.Add(new Image
        {
            Margin = new Thickness(0d, 0d, 0d, 20d),
            Source = ImageSource.FromFile("logo_tecnologia_symetra.png"),
            WidthRequest = 80d,
            HorizontalOptions = LayoutOptions.CenterAndExpand
        });

        return rodape;
    }

    /// <summary>
    /// Makes a tappable glyph: the text is a single character in the given icon font family, and
    /// the handler runs on each tap.
    /// </summary>
    private Label CriarIconeRede(string icone, string fonte, EventHandler<TappedEventArgs> aoTocar)
    {
        var label = new Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            FontFamily = fonte,
            Text = icone,
            WidthRequest = 60d
        };
        AplicarCorMenu(label, Label.TextColorProperty);

        var toque = new TapGestureRecognizer();
        toque.Tapped += aoTocar;
        label.GestureRecognizers.Add(toque);

        return label;
    }

    /// <summary>
    /// A resource that is missing or not a Color turns into null through the as cast, which gives
    /// null for that theme.
    /// </summary>
    private void AplicarCorMenu(BindableObject alvo, BindableProperty propriedade)
    {
        alvo.SetAppThemeColor(propriedade,
            ObterRecurso("MenuTextoLight") as Color,
            ObterRecurso("MenuTextoDark") as Color);
    }

    /// <summary>
    /// Searches the shell's own dictionary first, then the application's, and returns null when
    /// neither has the key.
    /// </summary>
    private object ObterRecurso(string chave)
    {
        if (Resources != null && Resources.TryGetValue(chave, out var valor))
            return valor;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(chave, out valor))
            return valor;
        return null;
    }
}
