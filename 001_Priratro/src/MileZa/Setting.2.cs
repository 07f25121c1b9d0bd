using System;

namespace MileZa
{
    partial class Setting
    {
        public bool ExibiuMensagemModoDark { get; set; }

        public bool ExibiuMensagemCarteirinha { get; set; }

        public int AnoLetivo { get; private set; }

        public string SoapEndpointURL { get; private set; }

        public Uri SoapEndpointURI { get; private set; }

        public string SoapNS { get; private set; }

        public bool ModoAluno { get; set; }

        public int IdAlunoSelecionado { get; set; }

        public string NomeAlunoSelecionado { get; set; }

        public string CodigoFixo { get; private set; }

        public string FrenteCarteirinha { get; private set; }

        public string VersoCarteirinha { get; private set; }

        public string Logomarca { get; private set; }
    }
}
