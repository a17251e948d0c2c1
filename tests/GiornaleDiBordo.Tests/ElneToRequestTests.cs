/*
 * Drives Request.SoapRequest against Risponditore, an HttpListener on loopback that takes one
 * request, records its body and Authorization header, waits an optional delay and then answers
 * with a fixed status and text. The first test checks the parsed reply and the posted envelope.
 * The second test checks four failures: a refused connection, a timeout, a SOAP fault and a plain
 * HTTP error. Each must come back with Error set and a message in ResultString. The using blocks
 * dispose each responder, which also ends its delay early.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using elneTo.core;
using Xunit;

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// elneTo's client of the remote SOAP service against a responder on 127.0.0.1 that answers
    /// what the test gives it.
    /// </summary>
    public class ElneToRequestTests
    {
        /// <summary>
        /// The SOAP 1.1 envelope namespace, used to build the replies and to query the posted
        /// request.
        /// </summary>
        private const string SoapEnv = "http://schemas.xmlsoap.org/soap/envelope/";

        [Fact]
        public async Task SoapRequest_RispostaLetta_EsitoPerPrimo()
        {
            // The response element holds esito first, then a record whose title carries an escaped
            // ampersand.
            string risposta = "<?xml version=\"1.0\"?><S:Envelope xmlns:S=\"" + SoapEnv + "\"><S:Body>"
                + "<ns2:verificaMessaggiResponse xmlns:ns2=\"http://ws.example/\"><esito>ok</esito>"
                + "<elemento_db><id_messaggio>7</id_messaggio><titolo>Avviso &amp; nota</titolo></elemento_db>"
                + "</ns2:verificaMessaggiResponse></S:Body></S:Envelope>";
            using (var server = new Risponditore(200, risposta, TimeSpan.Zero))
            {
                // Each property of the anonymous object is posted as a child element of the
                // operation. nota holds < and & to show that they are escaped on the way out and
                // read back intact.
                var parametri = new { ir = "ITA000012345", giorni = "3", nota = "a<b&c" };
                Request.RequestResult res = await new Request().SoapRequest(server.Url, "verificaMessaggi", parametri, TimeSpan.FromSeconds(10), "utente", "segreto");

                Assert.False(res.Error, res.ResultString);
                var xml = new XmlDocument();
                xml.LoadXml(res.ResultString);
                // The root of the returned XML must have esito as its first child.
                Assert.Equal("esito", xml.DocumentElement.FirstChild.Name);
                Assert.Equal("ok", xml.DocumentElement.FirstChild.InnerText);
                Assert.Equal("7", xml.DocumentElement["elemento_db"]["id_messaggio"].InnerText);
                Assert.Equal("Avviso & nota", xml.DocumentElement["elemento_db"]["titolo"].InnerText);

                // What was posted: the operation with one element per property, and the credentials.
                var richiesta = new XmlDocument();
                // The responder sets Corpo before it answers, so the field is filled by the time
                // the awaited call returns.
                richiesta.LoadXml(server.Corpo);
                var ns = new XmlNamespaceManager(richiesta.NameTable);
                ns.AddNamespace("s", SoapEnv);
                XmlNode operazione = richiesta.SelectSingleNode("/s:Envelope/s:Body/verificaMessaggi", ns);
                Assert.NotNull(operazione);
                Assert.Equal("ITA000012345", operazione["ir"].InnerText);
                Assert.Equal("3", operazione["giorni"].InnerText);
                Assert.Equal("a<b&c", operazione["nota"].InnerText);
                // The credentials travel as HTTP Basic: "utente:segreto" encoded in UTF-8, then in
                // Base64.
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("utente:segreto")), server.Autorizzazione);
            }
        }

        [Fact]
        public async Task SoapRequest_ErroriRiportatiInError()
        {
            // Nothing listening.
            Request.RequestResult rifiutata = await new Request().SoapRequest("http://127.0.0.1:" + PortaLibera() + "/", "verificaMessaggi", new { ir = "ITA000012345" }, TimeSpan.FromSeconds(10), "u", "p");
            // Nothing listens on a port that was just freed, so the connection is refused, and the
            // result must still carry a message.
            Assert.True(rifiutata.Error);
            Assert.False(string.IsNullOrEmpty(rifiutata.ResultString));

            // A reply later than the timeout.
            using (var lento = new Risponditore(200, "<x/>", TimeSpan.FromSeconds(5)))
            {
                var cronometro = System.Diagnostics.Stopwatch.StartNew();
                Request.RequestResult scaduta = await new Request().SoapRequest(lento.Url, "verificaMessaggi", null, TimeSpan.FromMilliseconds(500), "u", "p");
                Assert.True(scaduta.Error);
                Assert.StartsWith("Timeout", scaduta.ResultString);
                // The responder waits 5 s. Finishing well under 4 s shows that the call gave up at
                // its 500 ms timeout instead of waiting for the reply.
                Assert.True(cronometro.Elapsed < TimeSpan.FromSeconds(4));
            }

            // A SOAP fault with HTTP 500.
            string fault = "<S:Envelope xmlns:S=\"" + SoapEnv + "\"><S:Body><S:Fault><faultcode>S:Server</faultcode>"
                + "<faultstring>IR non abilitato</faultstring></S:Fault></S:Body></S:Envelope>";
            using (var server = new Risponditore(500, fault, TimeSpan.Zero))
            {
                Request.RequestResult res = await new Request().SoapRequest(server.Url, "verificaMessaggi", null, TimeSpan.FromSeconds(10), "u", "p");
                Assert.True(res.Error);
                // With status 500, the faultstring from the fault body reaches ResultString.
                Assert.Contains("IR non abilitato", res.ResultString);
            }

            // An HTTP error without a SOAP body.
            using (var server = new Risponditore(404, "not found", TimeSpan.Zero))
            {
                Request.RequestResult res = await new Request().SoapRequest(server.Url, "verificaMessaggi", null, TimeSpan.FromSeconds(10), "u", "p");
                Assert.True(res.Error);
                // The error body is not SOAP, so the status code must appear in the message.
                Assert.Contains("404", res.ResultString);
            }
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free port. The listener is stopped at once so the
        /// caller can bind that port itself.
        /// </summary>
        private static int PortaLibera()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int porta = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return porta;
        }

        /// <summary>Answers one request with the given status and text, after the given delay.</summary>
        private sealed class Risponditore : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly ManualResetEventSlim chiuso = new ManualResetEventSlim();
            public readonly string Url;
            public string Corpo;
            public string Autorizzazione;

            public Risponditore(int stato, string testo, TimeSpan ritardo)
            {
                // HttpListener prefixes must end with a slash.
                Url = "http://127.0.0.1:" + PortaLibera() + "/ws/";
                listener.Prefixes.Add(Url);
                listener.Start();
                // Serves exactly one request on a pool thread. The constructor returns as soon as
                // the listener has started.
                Task.Run(() =>
                {
                    try
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) Corpo = r.ReadToEnd();
                        Autorizzazione = ctx.Request.Headers["Authorization"];
                        // Waits for the delay, or less if Dispose sets the event first, so a slow
                        // responder does not keep its thread once its test ends.
                        chiuso.Wait(ritardo);
                        byte[] dati = Encoding.UTF8.GetBytes(testo);
                        ctx.Response.StatusCode = stato;
                        ctx.Response.ContentType = "text/xml; charset=utf-8";
                        ctx.Response.ContentLength64 = dati.Length;
                        ctx.Response.OutputStream.Write(dati, 0, dati.Length);
                        ctx.Response.Close();
                    }
                    catch (Exception) { }
                });
            }

            /// <summary>
            /// Setting the event first wakes a handler still in its delay. Closing the listener
            /// then stops it from taking requests.
            /// </summary>
            public void Dispose()
            {
                chiuso.Set();
                listener.Close();
            }
        }
    }
}
