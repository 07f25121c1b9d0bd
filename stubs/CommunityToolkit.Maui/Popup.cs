// Stands in for CommunityToolkit.Maui's Popup, v1 shape (the package is not served): the popup is shown as a
// modal page holding its Content, so it sits on Navigation.ModalStack; CloseAsync pops it and hands the result
// to ShowPopupAsync. The back button closes it with null, as a tap outside the toolkit's popup does.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Views;

[ContentProperty(nameof(Content))]
public class Popup : Element
{
	public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup),
		propertyChanged: (b, _, n) => { if (n is View v) SetInheritedBindingContext(v, b.BindingContext); });
	public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.LightGray);

	internal TaskCompletionSource<object> Resultado;
	internal Page Pagina;

	public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
	public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		if (Content != null)
			SetInheritedBindingContext(Content, BindingContext);
	}

	public async Task CloseAsync(object result = null)
	{
		var pagina = Pagina;
		Pagina = null;
		if (pagina != null && pagina.Navigation.ModalStack.LastOrDefault() == pagina)
			await pagina.Navigation.PopModalAsync(false);
		Resultado?.TrySetResult(result);
	}
}

public static class PopupExtensions
{
	public static async Task<object> ShowPopupAsync(this Page page, Popup popup)
	{
		popup.Resultado = new TaskCompletionSource<object>();
		popup.Pagina = new PaginaPopup(popup);
		await page.Navigation.PushModalAsync(popup.Pagina, false);
		return await popup.Resultado.Task;
	}

	sealed class PaginaPopup : ContentPage
	{
		readonly Popup popup;

		public PaginaPopup(Popup popup)
		{
			this.popup = popup;
			BackgroundColor = popup.Color;
			BindingContext = popup.BindingContext;
			Content = popup.Content;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Taken off the stack from outside (e.g. by a Shell navigation): closed with no result.
			if (popup.Pagina == this && !Navigation.ModalStack.Contains(this))
			{
				popup.Pagina = null;
				popup.Resultado.TrySetResult(null);
			}
		}

		protected override bool OnBackButtonPressed()
		{
			_ = popup.CloseAsync(null);
			return true;
		}
	}
}
