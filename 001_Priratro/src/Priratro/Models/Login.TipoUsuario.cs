/*
 * User types, stored as their int value in Usuario.Tipo.
 */
namespace Priratro.Models;

public partial class Login
{
    public enum TipoUsuario
    {
        Aluno = 1,
        Funcionario = 2,
        Responsável = 3,
        Corretor = 4
    }
}
