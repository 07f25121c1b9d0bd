using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace MileZa.Utils
{
    /// <summary>
    /// Chama uma operação SOAP e devolve o XML do elemento &lt;acaoResponse&gt; sem namespaces.
    /// Com a variável de ambiente MILEZA_SOAP definida, toda chamada vai para esse endereço.
    /// </summary>
    public class SoapClient
    {
        public enum SoapVersion
        {
            Soap11
        }

        private static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// Com throwExceptions falso, uma falha de rede, de tempo ou de formato devolve null.
        /// </summary>
        public async Task<string> PostAsyncAsString(Uri uri, SoapVersion version, string ns, string action,
            Dictionary<string, object> parameters, Dictionary<string, object> headers,
            bool throwExceptions = true, int timeout = 100000)
        {
            string endereco = Environment.GetEnvironmentVariable("MILEZA_SOAP");
            if (!string.IsNullOrEmpty(endereco))
            {
                uri = new Uri(endereco);
            }
            try
            {
                using (var http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(timeout) })
                using (var requisicao = new HttpRequestMessage(HttpMethod.Post, uri))
                {
                    requisicao.Headers.Add("SOAPAction", "\"" + ns + action + "\"");
                    requisicao.Content = new StringContent(Envelope(ns, action, parameters, headers).ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml");
                    using (var resposta = await http.SendAsync(requisicao))
                    {
                        string texto = await resposta.Content.ReadAsStringAsync();
                        if (throwExceptions)
                        {
                            resposta.EnsureSuccessStatusCode();
                        }
                        XElement corpo = XElement.Parse(texto).Element(soap + "Body").Elements().First();
                        return SemNamespaces(corpo).ToString(SaveOptions.DisableFormatting);
                    }
                }
            }
            catch (Exception) when (!throwExceptions)
            {
                return null;
            }
        }

        private static XElement Envelope(string ns, string action, Dictionary<string, object> parameters, Dictionary<string, object> headers)
        {
            XNamespace n = ns;
            return new XElement(soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", soap),
                new XAttribute(XNamespace.Xmlns + "xsi", xsi),
                headers == null || headers.Count == 0 ? null
                    : new XElement(soap + "Header", headers.Select(h => Elemento(n, h.Key, h.Value))),
                new XElement(soap + "Body",
                    new XElement(n + action, (parameters ?? new Dictionary<string, object>()).Select(p => Elemento(n, p.Key, p.Value)))));
        }

        /// <summary>
        /// null vira xsi:nil, uma lista de textos vira &lt;string&gt; por item, um par vira um elemento
        /// filho; int, bool e DateTime seguem o formato XML (invariante, "yyyy-MM-ddTHH:mm:ss").
        /// </summary>
        private static XElement Elemento(XNamespace n, string nome, object valor)
        {
            switch (valor)
            {
                case null:
                    return new XElement(n + nome, new XAttribute(xsi + "nil", true));
                case string texto:
                    return new XElement(n + nome, texto);
                case KeyValuePair<string, string> par:
                    return new XElement(n + nome, new XElement(n + par.Key, par.Value));
                case IEnumerable<string> lista:
                    return new XElement(n + nome, lista.Select(item => new XElement(n + "string", item)));
                default:
                    return new XElement(n + nome, valor);
            }
        }

        private static XElement SemNamespaces(XElement elemento)
        {
            return new XElement(elemento.Name.LocalName,
                elemento.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new XAttribute(a.Name.LocalName, a.Value)),
                elemento.Nodes().Select(no => no is XElement filho ? SemNamespaces(filho) : no));
        }
    }
}
