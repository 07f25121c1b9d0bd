using Priratro.ViewModels;
namespace Priratro.Pages;

// 15-05-2025 21:31:00 Criada a tela de notícias.

public partial class NoticiasPage : ContentPage {

    public NoticiasPage() {
        InitializeComponent();
    }
}
