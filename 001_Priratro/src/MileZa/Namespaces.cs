// Namespaces que App.xaml.cs e Notificacoes.xaml.cs importam sem usar nenhum tipo deles.
namespace MileZa.Services
{
}

namespace MileZa.Layouts
{
}
