using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace elneTo.core
{
    /// <summary>
    /// Client of the remote SOAP service: one SOAP 1.1 POST per operation, with HTTP basic
    /// authentication.
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Outcome of a request. Error set means ResultString holds the message (and Ex the
        /// exception, if any); otherwise ResultString holds the reply.
        /// </summary>
        public class RequestResult
        {
            public string ResultString;
            public bool Error;
            public Exception Ex;
            public bool Ok;
            public string code;
            public string description;

            public RequestResult()
            {
            }

            /// <summary>
            /// A negative code marks an error. The description is also the result text.
            /// </summary>
            public RequestResult(int code, string description)
            {
                this.code = code.ToString();
                this.description = description;
                ResultString = description;
                Error = code < 0;
            }

            public RequestResult(string resultString)
            {
                ResultString = resultString;
            }
        }

        private static readonly XNamespace soapEnv = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>
        /// Posts the operation to url: the request element is named after the operation and holds
        /// one child per public property of parameters (property name = element name, value as
        /// text). The reply's response element comes back as "&lt;response&gt;…&lt;/response&gt;"
        /// with its children (esito first) and without namespaces. Transport and HTTP errors,
        /// SOAP faults and the timeout come back with Error set. Without username the credentials
        /// are App.GB.soapUsername / App.GB.soapPassword.
        /// </summary>
        public async Task<RequestResult> SoapRequest(string url, string operation, object parameters, TimeSpan timeout, string username = null, string password = null)
        {
            try
            {
                if (username == null)
                {
                    // Where App cannot be loaded (no WPF) the request goes without credentials.
                    try { CredenzialiApp(out username, out password); } catch (Exception) { }
                }

                XElement richiesta = new XElement(operation);
                if (parameters != null)
                {
                    foreach (PropertyInfo p in parameters.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        // XElement escapes the value text (&, <, >).
                        richiesta.Add(new XElement(p.Name, Convert.ToString(p.GetValue(parameters, null)) ?? ""));
                    }
                }
                XElement envelope = new XElement(soapEnv + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soapEnv),
                    new XElement(soapEnv + "Body", richiesta));

                using (HttpClient client = new HttpClient { Timeout = timeout })
                using (HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    msg.Content = new StringContent("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml");
                    msg.Headers.Add("SOAPAction", "\"" + operation + "\"");
                    if (!string.IsNullOrEmpty(username))
                        msg.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));

                    using (HttpResponseMessage risposta = await client.SendAsync(msg).ConfigureAwait(false))
                    {
                        string testo = await risposta.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return Interpreta(risposta, testo);
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                return Errore("Timeout: nessuna risposta dal server entro " + timeout.TotalSeconds + " secondi", ex);
            }
            catch (Exception ex)
            {
                string messaggio = ex.Message;
                for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    if (!messaggio.Contains(inner.Message)) messaggio += " " + inner.Message;
                return Errore(messaggio, ex);
            }
        }

        private static RequestResult Interpreta(HttpResponseMessage risposta, string testo)
        {
            string erroreHttp = "Errore HTTP " + (int)risposta.StatusCode + " " + risposta.ReasonPhrase;
            XDocument xml;
            try
            {
                xml = XDocument.Parse(testo);
            }
            catch (Exception ex)
            {
                return Errore(risposta.IsSuccessStatusCode ? "Risposta del server non valida: " + ex.Message : erroreHttp, ex);
            }

            XElement body = xml.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "Body");
            XElement fault = body?.Elements().FirstOrDefault(e => e.Name.LocalName == "Fault");
            if (fault != null)
            {
                XElement faultString = fault.Descendants().FirstOrDefault(e => e.Name.LocalName == "faultstring" || e.Name.LocalName == "Text");
                return Errore("SOAP Fault: " + (faultString ?? fault).Value, null);
            }
            if (!risposta.IsSuccessStatusCode) return Errore(erroreHttp, null);

            XElement elementoRisposta = body?.Elements().FirstOrDefault();
            if (elementoRisposta == null) return Errore("Risposta del server senza contenuto", null);

            return new RequestResult(new XElement("response", elementoRisposta.Nodes().Select(SenzaNamespace)).ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// Copies a node with every element name reduced to its local name, so callers can read
        /// children by plain name ("esito"); attributes are left out.
        /// </summary>
        private static object SenzaNamespace(XNode nodo)
        {
            XElement elemento = nodo as XElement;
            if (elemento == null) return nodo;
            return new XElement(elemento.Name.LocalName, elemento.Nodes().Select(SenzaNamespace));
        }

        private static RequestResult Errore(string messaggio, Exception ex)
        {
            return new RequestResult { Error = true, ResultString = messaggio, Ex = ex };
        }

        /// <summary>
        /// The only place that reads App.GB, so Request can be loaded where the WPF App is not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CredenzialiApp(out string username, out string password)
        {
            username = App.GB.soapUsername;
            password = App.GB.soapPassword;
        }
    }
}
