/*
 * Observable data holder in which only Selecionado raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using Newtonsoft.Json;

namespace Priratro.Models;

public partial class Segurado : ObservableObject
{
    [ObservableProperty]
    [property: JsonIgnore]
    private bool selecionado;

    public string? CodigoInstituicao { get; set; }

    public string? Matricula { get; set; }

    public string Nome { get; set; }

    public string? Turma { get; set; }

    public DateTime DataNascimento { get; set; }

    public Carteirinha? Carteirinha { get; set; }

    public bool Ativo { get; set; }
}
