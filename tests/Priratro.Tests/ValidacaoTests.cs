/*
 * Checks the validation attributes and the order in which a form validates, calling IsValid and
 * Validate directly without starting the app. The assembly attribute below turns off parallel
 * execution for the whole test assembly. Because of it, tests that share the app environment and
 * its static failure settings run one at a time.
 */
using PlataformaDigital.DataAnnotations;
using Priratro.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Priratro.Tests;

/// <summary>Regras de validação em que o login e os formulários se apoiam.</summary>
public class ValidacaoTests
{
    /// <summary>
    /// An empty or null CPF passes, so requiring the field is left to another rule. "-24" differs
    /// from the valid number only in its last check digit. 111.111.111-11 must fail even though its
    /// check digits are consistent.
    /// </summary>
    [Theory]
    [InlineData("529.982.247-25", true)]
    [InlineData("52998224725", true)]
    [InlineData("", true)]
    [InlineData(null, true)]
    [InlineData("529.982.247-24", false)]
    [InlineData("529.982.247", false)]
    [InlineData("111.111.111-11", false)]
    [InlineData("abc.def.ghi-jk", false)]
    public void Cpf(string valor, bool valido) => Assert.Equal(valido, new CpfAttribute().IsValid(valor));

    /// <summary>
    /// The date must be a real day in exact dd/MM/yyyy form: 29/02 passes in the leap year 2008 but
    /// not in 2009, and single-digit parts fail.
    /// </summary>
    [Theory]
    [InlineData("29/02/2008", true)]
    [InlineData("", true)]
    [InlineData("29/02/2009", false)]
    [InlineData("2008-02-29", false)]
    [InlineData("1/2/2008", false)]
    public void Data(string valor, bool valido) => Assert.Equal(valido, new DateAttribute().IsValid(valor));

    /// <summary>
    /// A checkbox that was never set (null) counts as unchecked.
    /// </summary>
    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    [InlineData(null, false)]
    public void Marcado(bool? valor, bool valido) => Assert.Equal(valido, new AssertCheckedAttribute().IsValid(valor));

    [Theory]
    [InlineData(null, null, false)]
    [InlineData(2023, null, false)]
    [InlineData(2023, 1, true)]
    public void SemRegraValeQuandoTodosOsCamposValem(int? ano, int? area, bool valido)
    {
        // With no rule passed to Validate, the filter is valid only when every field is. Área
        // reports "Obrigatório" whenever it is null, even when Ano is set.
        var filtro = new FiltroQuestoesEnem();
        filtro.Ano.Value = ano == null ? null : new KeyValuePair<int, string>(ano.Value, $"{ano}");
        filtro.Area.Value = area == null ? null : new KeyValuePair<int, string>(area.Value, "Área");

        filtro.Validate(null);

        Assert.Equal(valido, filtro.IsValid);
        Assert.Equal(area == null ? "Obrigatório" : null, filtro.Area.FirstErrorMessage);
    }

    [Theory]
    [InlineData("", "Obrigatório")]
    [InlineData("31/02/2010", "Inválido")]
    [InlineData("28/02/2010", null)]
    public void CadaCampoValidaSeuValor(string nascimento, string erro)
    {
        var login = new Login();
        login.DataNascimento.Value = nascimento;
        login.CpfResponsavel.Value = "529.982.247-24";
        login.Telefone.Value = "(11)9876-543";
        login.ConcordaComTermos.Value = true;

        login.Validate(null);

        // An empty date gives "Obrigatório", while an impossible date such as 31/02 gives
        // "Inválido".
        Assert.Equal(erro == null, login.DataNascimento.IsValid);
        Assert.Equal(erro, login.DataNascimento.FirstErrorMessage);
        Assert.Equal("Inválido", login.CpfResponsavel.FirstErrorMessage);
        Assert.Equal("Incompleto", login.Telefone.FirstErrorMessage);
        // CpfAluno is left empty and passes, as an empty CPF does above. ResponsavelCiente is
        // never set and fails, as a null checkbox does.
        Assert.True(login.CpfAluno.IsValid);
        Assert.True(login.ConcordaComTermos.IsValid);
        Assert.False(login.ResponsavelCiente.IsValid);
        Assert.False(login.IsValid);
    }

    [Fact]
    public void ARegraDecideDepoisDaValidacaoDosCampos()
    {
        var login = new Login();
        login.Matricula.Value = "123";
        login.DataNascimento.Value = "01/01/2010";
        bool? matriculaValidaNaRegra = null;

        // Como em IncluirDependenteViewModel: a regra lê o resultado dos campos e pode invalidar um deles.
        login.Validate(() =>
        {
            // The rule runs after the fields have been validated, so it sees Matricula as valid
            // and can then mark it invalid with its own message.
            matriculaValidaNaRegra = login.Matricula.IsValid;
            login.Matricula.IsValid = false;
            login.Matricula.ErrorMessages = new List<string> { "Já adicionada" };
            return login.DataNascimento.IsValid;
        });

        Assert.True(matriculaValidaNaRegra);
        // The rule's result decides the form's validity: the login counts as valid here even
        // though Senha is still invalid.
        Assert.True(login.IsValid);
        Assert.False(login.Senha.IsValid);
        Assert.False(login.Matricula.IsValid);
        Assert.Equal("Já adicionada", login.Matricula.FirstErrorMessage);

        // Validating again re-checks the fields, which clears the rule's earlier mark on
        // Matricula, and the false result then makes the whole form invalid.
        login.Validate(() => false);
        Assert.True(login.Matricula.IsValid);
        Assert.False(login.IsValid);
    }
}
