using CommunityToolkit.Mvvm.ComponentModel;

namespace PlataformaDigital.Validations
{
    /// <summary>
    /// A form field's value with the result of its validation, for binding.
    /// </summary>
    public class ValidatebleProperty<T> : ObservableObject, IValidatebleProperty
    {
        private T value;
        private bool isValid = true;
        private List<string> errorMessages = new List<string>();

        public T Value
        {
            get => value;
            set => SetProperty(ref this.value, value);
        }

        public bool IsValid
        {
            get => isValid;
            set => SetProperty(ref isValid, value);
        }

        public List<string> ErrorMessages
        {
            get => errorMessages;
            set
            {
                if (SetProperty(ref errorMessages, value))
                    OnPropertyChanged(nameof(FirstErrorMessage));
            }
        }

        public string FirstErrorMessage => ErrorMessages?.FirstOrDefault();

        object IValidatebleProperty.Value => Value;
    }

    /// <summary>
    /// Access to the value of a <see cref="ValidatebleProperty{T}"/> without knowing its type.
    /// </summary>
    internal interface IValidatebleProperty
    {
        object Value { get; }
        bool IsValid { get; set; }
        List<string> ErrorMessages { get; set; }
    }
}
