/*
 * Builds one shared Setting on first use, filling fixed defaults (the current year, the SOAP
 * endpoint and namespace, empty strings) and then overlaying the five saved choices from
 * setting.xml in Database.Pasta. Salva writes those same five values back to that file. Both paths
 * lock the same object.
 */
using Xamarin.Essentials;
using System;
using System.IO;
using System.Xml.Linq;

namespace MileZa
{
    partial class Setting
    {
        private static Setting setting;

        /// <summary>
        /// Guards both creating the instance and writing the file, so concurrent first calls build
        /// only one Setting.
        /// </summary>
        private static readonly object trava = new object();

        private static string Arquivo => Path.Combine(Database.Pasta, "setting.xml");

        /// <summary>
        /// The single instance: the current school year, the login SOAP service and, read from
        /// setting.xml in the data folder, the choices kept between runs.
        /// </summary>
        public static Setting Current
        {
            get
            {
                lock (trava)
                {
                    if (setting == null)
                    {
                        var atual = new Setting
                        {
                            AnoLetivo = DateTime.Today.Year,
                            SoapEndpointURL = "https://www.servidor.example/aplicativo/v2/aplicativo.asmx",
                            SoapNS = "http://servicos.example/",
                            CodigoFixo = "",
                            FrenteCarteirinha = "",
                            VersoCarteirinha = "",
                            Logomarca = ""
                        };
                        atual.SoapEndpointURI = new Uri(atual.SoapEndpointURL);
                        if (File.Exists(Arquivo))
                        {
                            XElement xml = XElement.Load(Arquivo);
                            // A missing element converts to null, so ?? supplies the default; a
                            // file without ModoAluno yields false.
                            atual.IdAlunoSelecionado = (int?)xml.Element(nameof(IdAlunoSelecionado)) ?? 0;
                            // Stays null when the element is absent.
                            atual.NomeAlunoSelecionado = (string)xml.Element(nameof(NomeAlunoSelecionado));
                            atual.ModoAluno = (bool?)xml.Element(nameof(ModoAluno)) ?? false;
                            atual.ExibiuMensagemModoDark = (bool?)xml.Element(nameof(ExibiuMensagemModoDark)) ?? false;
                            atual.ExibiuMensagemCarteirinha = (bool?)xml.Element(nameof(ExibiuMensagemCarteirinha)) ?? false;
                        }
                        setting = atual;
                    }
                    return setting;
                }
            }
        }

        private void Salva()
        {
            // Only the shared instance persists; any other Setting returns without writing.
            if (setting != this)
                return;
            lock (trava)
            {
                // Element names come from nameof, matching the reads in Current; a null
                // NomeAlunoSelecionado saves as an empty element and reads back as "" rather than
                // null.
                new XElement("Setting",
                    new XElement(nameof(IdAlunoSelecionado), IdAlunoSelecionado),
                    new XElement(nameof(NomeAlunoSelecionado), NomeAlunoSelecionado),
                    new XElement(nameof(ModoAluno), ModoAluno),
                    new XElement(nameof(ExibiuMensagemModoDark), ExibiuMensagemModoDark),
                    new XElement(nameof(ExibiuMensagemCarteirinha), ExibiuMensagemCarteirinha)).Save(Arquivo);
            }
        }
    }
}
