/*
 * Holds the values behind a login, each field wrapped in a ValidatebleProperty and annotated with
 * the rules it must meet, with the Portuguese error text shown in each attribute. The MVVM
 * Toolkit's ObservableProperty attribute generates a public property with change notification for
 * each field. The class inherits ValidatebleObject; it only declares the rules and runs no
 * validation itself.
 */
using PlataformaDigital.Validations;
using PlataformaDigital.DataAnnotations;

using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Priratro.Models;

public partial class Login : ValidatebleObject
{
    [ObservableProperty]
    [Required(ErrorMessage = "Obrigatório")]
    ValidatebleProperty<String> codigoPriratro = new();

    [ObservableProperty]
    [Required(ErrorMessage = "Obrigatório")]
    ValidatebleProperty<int?> tipo = new();

    [ObservableProperty]
    [Required(ErrorMessage = "Obrigatório")]
    ValidatebleProperty<string> matricula = new();

    /// <summary>
    /// The date is kept as a string and checked by the Date rule, not held as a DateTime.
    /// </summary>
    [ObservableProperty]
    [Required(ErrorMessage = "Obrigatório"), Date(ErrorMessage = "Inválido")]
    ValidatebleProperty<string> dataNascimento = new();

    /// <summary>
    /// This field has no Required rule, unlike cpfResponsavel, so only the Cpf rule applies to it.
    /// </summary>
    [ObservableProperty]
    [Cpf(ErrorMessage = "Inválido")]
    ValidatebleProperty<string> cpfAluno = new();

    [ObservableProperty]
    [Required(ErrorMessage = "Obrigatório")]
    ValidatebleProperty<string> nomeResponsavel = new();

    [ObservableProperty]
    [Required(ErrorMessage = "Obrigatório"), Cpf(ErrorMessage = "Inválido")]
    ValidatebleProperty<string> cpfResponsavel = new();

    [ObservableProperty]
    [Required(ErrorMessage = "Obrigatório")]
    ValidatebleProperty<string> senha = new();

    [ObservableProperty]
    [Required(ErrorMessage = "Obrigatório")]
    ValidatebleProperty<string> susep = new();

    [ObservableProperty]
    [EmailAddress(ErrorMessage = "Inválido")]
    ValidatebleProperty<String> email = new();

    /// <summary>
    /// The value must have no spaces: "(11)98765-4321" and "(11)8765-4321" match, but "(11)
    /// 98765-4321" fails.
    /// </summary>
    [ObservableProperty]
    [RegularExpression(@"^\(\d{2}\)\d{4,5}-\d{4}$", ErrorMessage = "Incompleto")]
    ValidatebleProperty<String> telefone = new();

    /// <summary>
    /// This field has no validation attribute.
    /// </summary>
    [ObservableProperty]
    ValidatebleProperty<bool> temWhatsapp = new();

    [ObservableProperty]
    [AssertChecked(ErrorMessage = "Obrigatório")]
    ValidatebleProperty<bool> responsavelCiente = new();

    [ObservableProperty]
    [AssertChecked(ErrorMessage = "Obrigatório")]
    ValidatebleProperty<bool> concordaComTermos = new();
}
