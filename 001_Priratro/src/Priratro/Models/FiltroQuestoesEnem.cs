/*
 * Holds four filter choices, each wrapped in a ValidatebleProperty of an optional key/label pair,
 * inside a ValidatebleObject. Each field starts as a new wrapper, so none is null at the start.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PlataformaDigital.Validations;
using System.ComponentModel.DataAnnotations;

namespace Priratro.Models
{
    public partial class FiltroQuestoesEnem : ValidatebleObject
    {


        /// <summary>
        /// Only ano and area carry Required; disciplina and assunto have no validation attribute
        /// and may be left unselected.
        /// </summary>
        [Required(ErrorMessage = "Obrigatório"), ObservableProperty]
        private ValidatebleProperty<KeyValuePair<int, string>?> ano = new();

        [Required(ErrorMessage = "Obrigatório"), ObservableProperty]
        private ValidatebleProperty<KeyValuePair<int, string>?> area = new();

        [ObservableProperty]
        private ValidatebleProperty<KeyValuePair<int, string>?> disciplina = new();

        [ObservableProperty]
        private ValidatebleProperty<KeyValuePair<int, string>?> assunto = new();
    }
}
