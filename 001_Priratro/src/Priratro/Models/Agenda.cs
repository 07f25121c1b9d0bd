/*
 * Holds a dated entry whose title and selection flag raise change notifications, with selection
 * kept out of JSON.
 */
using Newtonsoft.Json;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Priratro.Models;

public partial class Agenda : ObservableObject
{
	public DateTime Data { get; set; }
	[ObservableProperty]
	private string titulo;

	[ObservableProperty]
	[property: JsonIgnore]
	private bool selecionado;
}
