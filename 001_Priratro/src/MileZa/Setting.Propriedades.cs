/*
 * Settings of the partial Setting class. Each property with a public setter stores the value and
 * calls Salva on every assignment, even when the value is unchanged. Properties with a private
 * setter can be assigned only inside Setting.
 */
using System;

namespace MileZa
{
    partial class Setting
    {
        public bool ExibiuMensagemModoDark { get; set { field = value; Salva(); } }

        public bool ExibiuMensagemCarteirinha { get; set { field = value; Salva(); } }

        public int AnoLetivo { get; private set; }

        public string SoapEndpointURL { get; private set; }

        public Uri SoapEndpointURI { get; private set; }

        public string SoapNS { get; private set; }

        public bool ModoAluno { get; set { field = value; Salva(); } }

        public int IdAlunoSelecionado { get; set { field = value; Salva(); } }

        public string NomeAlunoSelecionado { get; set { field = value; Salva(); } }

        public string CodigoFixo { get; private set; }

        public string FrenteCarteirinha { get; private set; }

        public string VersoCarteirinha { get; private set; }

        public string Logomarca { get; private set; }
    }
}
