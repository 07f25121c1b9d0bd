// Stands in for CommunityToolkit.Maui's behaviors (the package is not served): only the members the app uses.
using System.Reflection;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Behaviors;

/// <summary>Base: the behavior takes its view's BindingContext, as the toolkit's behaviors do.</summary>
public abstract class BaseBehavior<TView> : Behavior<TView> where TView : VisualElement
{
	protected TView View { get; private set; }

	protected override void OnAttachedTo(TView bindable)
	{
		base.OnAttachedTo(bindable);
		View = bindable;
		SetBinding(BindingContextProperty, new Binding(nameof(BindingContext), source: bindable));
	}

	protected override void OnDetachingFrom(TView bindable)
	{
		RemoveBinding(BindingContextProperty);
		View = null;
		base.OnDetachingFrom(bindable);
	}
}

/// <summary>Runs <see cref="Command"/> when the view raises the event named <see cref="EventName"/>, passing the event args.</summary>
public class EventToCommandBehavior : BaseBehavior<VisualElement>
{
	public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
	public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

	EventInfo evento;
	Delegate manipulador;

	public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
	/// <summary>
	/// This stub has no CommandParameter or EventArgsConverter and always passes the event args.
	/// The toolkit's behavior passes CommandParameter, or the converted args, when those are set.
	/// </summary>
	public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

	protected override void OnAttachedTo(VisualElement bindable)
	{
		base.OnAttachedTo(bindable);
		evento = bindable.GetType().GetRuntimeEvent(EventName) ?? throw new ArgumentException($"{nameof(EventToCommandBehavior)}: evento '{EventName}' não encontrado");
		var metodo = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvento), BindingFlags.NonPublic | BindingFlags.Instance);
		manipulador = metodo.CreateDelegate(evento.EventHandlerType, this);
		evento.AddEventHandler(bindable, manipulador);
	}

	protected override void OnDetachingFrom(VisualElement bindable)
	{
		evento?.RemoveEventHandler(bindable, manipulador);
		evento = null;
		base.OnDetachingFrom(bindable);
	}

	void OnEvento(object sender, object eventArgs)
	{
		if (Command?.CanExecute(eventArgs) ?? false)
			Command.Execute(eventArgs);
	}
}

/// <summary>Applies <see cref="Mask"/> to the text typed into the view: each 'X' takes one character, the other characters are inserted.</summary>
public class MaskedBehavior : BaseBehavior<InputView>
{
	public static readonly BindableProperty MaskProperty = BindableProperty.Create(nameof(Mask), typeof(string), typeof(MaskedBehavior));

	/// <summary>
	/// The placeholder character is fixed as 'X' in this stub. The toolkit's MaskedBehavior reads
	/// it from UnmaskedCharacter, whose default is 'X'.
	/// </summary>
	public string Mask { get => (string)GetValue(MaskProperty); set => SetValue(MaskProperty, value); }

	protected override void OnAttachedTo(InputView bindable)
	{
		base.OnAttachedTo(bindable);
		bindable.TextChanged += OnTextChanged;
	}

	protected override void OnDetachingFrom(InputView bindable)
	{
		bindable.TextChanged -= OnTextChanged;
		base.OnDetachingFrom(bindable);
	}

	void OnTextChanged(object sender, TextChangedEventArgs e)
	{
		var texto = Aplicar(e.NewTextValue);
		if (texto != e.NewTextValue)
			((InputView)sender).Text = texto;
	}

	string Aplicar(string texto)
	{
		if (string.IsNullOrEmpty(texto) || string.IsNullOrEmpty(Mask))
			return texto;
		var literais = Mask.Where(c => c != 'X').ToHashSet();
		var entrada = texto.Where(c => !literais.Contains(c)).ToArray();
		var saida = new System.Text.StringBuilder();
		int i = 0;
		foreach (var m in Mask)
		{
			if (i == entrada.Length)
				break;
			saida.Append(m == 'X' ? entrada[i++] : m);
		}
		return saida.ToString();
	}
}

/// <summary>Status bar colour and style: there is no status bar here, so the values are kept and do nothing.</summary>
public class StatusBarBehavior : BaseBehavior<Page>
{
	/// <summary>
	/// In the toolkit these values set the platform status bar's colour and content style.
	/// </summary>
	public static readonly BindableProperty StatusBarColorProperty = BindableProperty.Create(nameof(StatusBarColor), typeof(Color), typeof(StatusBarBehavior), Colors.Transparent);
	public static readonly BindableProperty StatusBarStyleProperty = BindableProperty.Create(nameof(StatusBarStyle), typeof(StatusBarStyle), typeof(StatusBarBehavior), StatusBarStyle.Default);

	public Color StatusBarColor { get => (Color)GetValue(StatusBarColorProperty); set => SetValue(StatusBarColorProperty, value); }
	public StatusBarStyle StatusBarStyle { get => (StatusBarStyle)GetValue(StatusBarStyleProperty); set => SetValue(StatusBarStyleProperty, value); }
}
