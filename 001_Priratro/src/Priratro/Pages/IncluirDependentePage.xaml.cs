using Priratro.ViewModels;

namespace Priratro.Pages
{
    public partial class IncluirDependentePage : ContentPage
    {
	    /// <summary>
	    /// Initializes a new instance of the <see cref="IncluirDependentePage"/> class.
	    /// </summary>
	    public IncluirDependentePage()
        {
            InitializeComponent();
        }
    }
}
