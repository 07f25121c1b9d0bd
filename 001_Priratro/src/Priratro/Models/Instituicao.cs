/*
 * Describes an institution: optional code, name, logo and site strings, then the boolean switches
 * TemPriratro, TemEducacional and a run of Exibe flags. Each switch is false unless it is set.
 */
namespace Priratro.Models
{
    public class Instituicao
    {
        public string? Codigo { get; set; }
        public string? Nome { get; set; }
        public string? Logo { get; set; }
        public string? Site { get; set; }
        public bool TemPriratro { get; set; }
        public bool TemEducacional { get; set; }
        public bool ExibeSite { get; set; }
        /// <summary>
        /// ExibeCantinaSegura, ExibeDocumentosReembolso and ExibeBoasVindas have the same names as
        /// Configuracao fields, but these default to false, while Configuracao.DefaultValues sets
        /// those to true.
        /// </summary>
        public bool ExibeCantinaSegura { get; set; }
        public bool ExibeEnem { get; set; }
        public bool ExibeCalendario { get; set; }
        public bool ExibeProtecoes { get; set; }
        public bool ExibeRede { get; set; }
        public bool ExibeCircular { get; set; }
        public bool ExibeMaterial { get; set; }
        public bool ExibeMural { get; set; }
        public bool ExibeNotificacao { get; set; }
        public bool ExibeNotas { get; set; }
        public bool ExibeFrequencia { get; set; }
        public bool ExibeVideos { get; set; }
        public bool ExibeProvas { get; set; }
        public bool ExibeSelfie { get; set; }
        public bool ExibeDocumentosReembolso { get; set; }
        public bool ExibeBoasVindas { get; set; }
        public bool ExibeProducao { get; set; }
    }
}
