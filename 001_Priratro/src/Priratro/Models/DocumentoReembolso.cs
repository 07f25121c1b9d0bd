/*
 * Identifies a reimbursement document by integer id, with an optional name and file.
 */
namespace Priratro.Models;

public class DocumentoReembolso
{
    public int Id { get; set; }
    public string? Nome { get; set; }
    public string? Arquivo { get; set; }
}
