using System.ComponentModel.DataAnnotations;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PlataformaDigital.Validations
{
    /// <summary>
    /// Formulário cujos campos são <see cref="ValidatebleProperty{T}"/> com atributos de validação.
    /// </summary>
    public class ValidatebleObject : ObservableValidator
    {
        private bool isValid = true;

        public bool IsValid
        {
            get => isValid;
            private set => SetProperty(ref isValid, value);
        }

        /// <summary>
        /// Valida o valor de cada campo pelos atributos da sua propriedade e depois aplica a regra do
        /// formulário, que pode ajustar os campos; sem regra, o formulário vale quando todos os campos valem.
        /// </summary>
        public void Validate(Func<bool> regra)
        {
            var campos = new List<IValidatebleProperty>();
            foreach (var propriedade in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (propriedade.GetValue(this) is not IValidatebleProperty campo)
                    continue;

                var erros = new List<ValidationResult>();
                var contexto = new ValidationContext(this) { MemberName = propriedade.Name, DisplayName = propriedade.Name };
                // Um campo apagado ("") vale como vazio: só Required o recusa (EmailAddress recusaria "").
                campo.IsValid = Validator.TryValidateValue(campo.Value is "" ? null : campo.Value, contexto, erros, propriedade.GetCustomAttributes<ValidationAttribute>());
                campo.ErrorMessages = erros.Select(e => e.ErrorMessage).ToList();
                campos.Add(campo);
            }

            IsValid = regra?.Invoke() ?? campos.All(c => c.IsValid);
        }
    }
}
