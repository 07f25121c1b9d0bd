using System.ComponentModel.DataAnnotations;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PlataformaDigital.Validations
{
    /// <summary>
    /// Form whose fields are <see cref="ValidatebleProperty{T}"/> with validation attributes.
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
        /// Validates each field's value against its property's attributes, then applies the form rule, which
        /// may adjust the fields; with no rule, the form is valid when every field is.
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
