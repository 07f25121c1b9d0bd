/*
 * Sends a SOAP 1.1 request and returns the first element of the reply's body as XML text.
 * PostAsyncAsString picks the address and builds the envelope with Envelope, which turns each
 * header and parameter into an element through Elemento. It then posts the envelope and passes the
 * reply's first Body child through SemNamespaces, so callers can find elements by local name
 * alone. Failures either propagate or yield null, depending on throwExceptions.
 */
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
    /// Calls a SOAP operation and returns the XML of the &lt;acaoResponse&gt; element without namespaces.
    /// When the MILEZA_SOAP environment variable is set, every call goes to that address.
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
        /// With throwExceptions false, a network, timeout or format failure returns null.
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
                    // The header value is ns and action joined and wrapped in quotes, so ns must
                    // carry its own trailing separator; ns "urn:svc/" with action "Op" gives
                    // "urn:svc/Op" in quotes.
                    requisicao.Headers.Add("SOAPAction", "\"" + ns + action + "\"");
                    requisicao.Content = new StringContent(Envelope(ns, action, parameters, headers).ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml");
                    using (var resposta = await http.SendAsync(requisicao))
                    {
                        string texto = await resposta.Content.ReadAsStringAsync();
                        // The status is checked only with throwExceptions. Otherwise an error
                        // status whose body is still an envelope is parsed and returned as usual,
                        // for example a Fault element.
                        if (throwExceptions)
                        {
                            resposta.EnsureSuccessStatusCode();
                        }
                        // Takes whatever first child Body has. A Body with no children makes First
                        // throw, and a reply that is not XML makes Parse throw.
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
            // Header entries, the action element and its parameters all sit in ns. A null or empty
            // header dictionary omits the Header element, and null parameters give an empty action
            // element.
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
        /// null becomes xsi:nil, a list of strings one &lt;string&gt; per item, a pair a child element;
        /// int, bool and DateTime use XML format (invariant, "yyyy-MM-ddTHH:mm:ss").
        /// </summary>
        private static XElement Elemento(XNamespace n, string nome, object valor)
        {
            switch (valor)
            {
                case null:
                    return new XElement(n + nome, new XAttribute(xsi + "nil", true));
                case string texto:
                    return new XElement(n + nome, texto);
                // Wraps one child element; for example, Authentication with the pair (Token,
                // value) becomes an Authentication element containing a Token element that holds
                // the value.
                case KeyValuePair<string, string> par:
                    return new XElement(n + nome, new XElement(n + par.Key, par.Value));
                case IEnumerable<string> lista:
                    return new XElement(n + nome, lista.Select(item => new XElement(n + "string", item)));
                default:
                    return new XElement(n + nome, valor);
            }
        }

        /// <summary>
        /// Rebuilds the tree recursively under local names. Namespace declarations are dropped, the
        /// other attributes lose their prefixes, and text and other non-element nodes are carried
        /// over.
        /// </summary>
        private static XElement SemNamespaces(XElement elemento)
        {
            return new XElement(elemento.Name.LocalName,
                elemento.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new XAttribute(a.Name.LocalName, a.Value)),
                elemento.Nodes().Select(no => no is XElement filho ? SemNamespaces(filho) : no));
        }
    }
}
