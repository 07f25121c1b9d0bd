/*
 * The logged-in user, saved to usuario.json. Tipo holds a TipoUsuario value, and
 * IgnorarPreenchimento marks a skipped profile completion.
 */
namespace Priratro.Models;

public class Usuario
{
    public int Tipo { get; set; }

    public string? CodigoInstituicao { get; set; }

    public string? Login { get; set; }

    public string? Senha { get; set; }

    public string? Nome { get; set; }

    public string? Email { get; set; }

    public string? Telefone { get; set; }

    public string? Susep { get; set; }

    public bool IgnorarPreenchimento { get; set; }
}
