/*
 * Two async methods call a SOAP web service through Request.SoapRequest, parse the XML reply and
 * report the outcome in a Request.RequestResult, whose ResultString carries an Italian message for
 * the user. The first sends the given key and fills App.GB.listaImbarcazioni with one Imbarcazione
 * per "peschereccio" node. The second sends App.GB.ir, copies the "intervallo" value into
 * App.GB.abilitazioneInWhiteList and saves it through DL_MV2JANAG. Both count a reply as
 * successful only when it holds an "esito" element equal to "ok", and both set the cursor back to
 * the arrow before every return after the request.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using elneTo.core;
using elneTo.dataLayer;
using System.Xml;
using System.Collections.Generic;
using elneTo.businessLayer;
using System.Xml.XPath;

namespace elneTo.businessLayer
{
    partial class Api
    {
        /// <summary>
        /// Metodo che utilizza il webservice per ottenere la lista delle imbarcazioni dell'armatore
        /// </summary>
        public async Task<Request.RequestResult> ListaImbarcazioniArmatoreDinamico(string chiaveSw)
        {
            // Shows the wait cursor for the whole call; each return below, including the catch
            // block, sets it back to the arrow.
            Mouse.OverrideCursor = Cursors.Wait;

            Request.RequestResult result = new Request.RequestResult();
            result.ResultString = "";
            result.Ex = null;
            result.Error = false;

            try
            {
                dynamic getInfo = new { chiaveSw = chiaveSw };

                Request request = new Request();
                // The key travels in an anonymous object with a single property named chiaveSw;
                // the timeout is App.GB.requestTimeout read as milliseconds, so 30000 gives 30
                // seconds.
                Request.RequestResult requestResult = await request.SoapRequest(App.GB.url, App.GB.API_AUTENTICA_ARMATORE, getInfo, TimeSpan.FromMilliseconds(App.GB.requestTimeout));


                // A transport failure returns at once with the lower-level message in parentheses,
                // and nothing is parsed.
                if (requestResult.Error)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;

                    result.ResultString = "Errore nella Validazione dell'Armatore.\nControllare la connessione di rete.\n(" + requestResult.ResultString + ")";
                    result.Error = true;

                    return result;
                }


                List<Imbarcazione> listaImbarcazioni = new List<Imbarcazione>();


                XmlDocument doc = new XmlDocument();
                // A null XmlResolver stops the parser from resolving external resources, such as
                // DTDs or entities, that the reply refers to.
                doc.XmlResolver = null;
                // LoadXml throws on malformed XML, which ends up in the catch block.
                doc.LoadXml(requestResult.ResultString);



                // The result counts as failed until an "esito" element says "ok", so a reply
                // without "esito" is returned as a server error.
                result.Error = true;
                result.ResultString = "Errore dal Server, riprovare successivamente.";

                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {

                    if (node.Name.Equals("esito"))
                    {
                        // Any value other than exactly "ok" stops parsing at once and puts the
                        // server text in the message; the comparison is case-sensitive and does
                        // not trim.
                        if (node.InnerText != "ok")
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;

                            result.ResultString = "Errore dal Server: " + node.InnerText;
                            result.Error = true;
                            return result;
                        }
                        
                        // Only "esito" changes Error, so it may come before or after the boat
                        // nodes.
                        result.Error = false;
                        result.ResultString = "";

                    }


                    if (node.Name.Equals("peschereccio"))
                    {
                        // Each "peschereccio" node yields one Imbarcazione; child elements with
                        // other names are ignored, and a missing child leaves its property at its
                        // default.
                        Imbarcazione imbarcazione = new Imbarcazione();

                        foreach (XmlNode nodePESCHERECCIO in node.ChildNodes)
                        {

                            // Names must match exactly, and if a child repeats, the later text
                            // overwrites the earlier one.
                            if (nodePESCHERECCIO.Name == "ir") imbarcazione.Ir = nodePESCHERECCIO.InnerText;
                            if (nodePESCHERECCIO.Name == "nome_na") imbarcazione.Na = nodePESCHERECCIO.InnerText;
                            if (nodePESCHERECCIO.Name == "targa_xr") imbarcazione.Xr = nodePESCHERECCIO.InnerText;
                            if (nodePESCHERECCIO.Name == "id_radio_rc") imbarcazione.Rc = nodePESCHERECCIO.InnerText;
                            if (nodePESCHERECCIO.Name == "partita") imbarcazione.Partita = nodePESCHERECCIO.InnerText;
                            if (nodePESCHERECCIO.Name == "imo") imbarcazione.Imo = nodePESCHERECCIO.InnerText;
                            if (nodePESCHERECCIO.Name == "gt") imbarcazione.Gt = nodePESCHERECCIO.InnerText;
                            if (nodePESCHERECCIO.Name == "lft") imbarcazione.Lft = nodePESCHERECCIO.InnerText;
                            if (nodePESCHERECCIO.Name == "iccat") imbarcazione.Iccat = nodePESCHERECCIO.InnerText;
                            

                        }

                        listaImbarcazioni.Add(imbarcazione);

                    }

                    // This runs after every child node, so the global ends up holding the same
                    // list with every boat parsed, even when the reply is later reported as an
                    // error. A reply with no children leaves the global unchanged.
                    App.GB.listaImbarcazioni= listaImbarcazioni;

                }

                Mouse.OverrideCursor = Cursors.Arrow;

                if (result.Error == true) return result;

            }
            catch (Exception exp)
            {
                Mouse.OverrideCursor = Cursors.Arrow;

                // Any exception, from the request or from parsing, becomes an error result instead
                // of reaching the caller.
                result.ResultString = "Errore nella validazione dell'Armatore, riprovare successivamente.\n(Err: " + exp.Message + ")";
                result.Error = true;
            }

            return result;

        }


        /// <summary>
        /// Metodo che utilizza il webservice per verificare la presenza dell'imbarcazione in WhiteList
        /// </summary>
        public static async Task<Request.RequestResult> VerificaPresenzaInWhiteListDinamico()
        {

            // Unlike the method above, this one is static and never shows the wait cursor, yet it
            // resets the cursor to the arrow on each exit.
            Request.RequestResult result = new Request.RequestResult();
            result.ResultString = "";
            result.Ex = null;
            result.Error = false;

            try
            {
                // Sends the identifier already held in App.GB.ir, so that value must be set before
                // this is called.
                dynamic getInfo = new { ir = App.GB.ir };

                Request request = new Request();
                Request.RequestResult requestResult = await request.SoapRequest(App.GB.url, App.GB.API_PARTENZA_DEROGA, getInfo, TimeSpan.FromMilliseconds(App.GB.requestTimeout));


                if (requestResult.Error)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;

                    result.ResultString = "Errore nella notifica , controllare che sia presente la connessione Internet.\n(" + requestResult.ResultString + ")";
                    result.Error = true;

                    return result;
                }


                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(requestResult.ResultString);



                // Same rule as the boat list: the result stays failed until an "esito" of "ok" is
                // seen.
                result.Error = true;
                result.ResultString = "Errore dal Server, riprovare successivamente.";

                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {

                    if (node.Name.Equals("esito"))
                    {
                        if (node.InnerText != "ok")
                        {
                            Mouse.OverrideCursor = Cursors.Arrow;

                            result.ResultString = "Errore dal Server: " + node.InnerText;
                            result.Error = true;
                            return result;
                        }
                        
                        result.Error = false;
                        result.ResultString = "";

                    }

                    if (node.Name.Equals("intervallo"))
                    {
                        // An empty "intervallo" stores "N" and any other text is stored unchanged.
                        // If the element is missing, the previous global value is kept and is what
                        // gets saved below.
                        if (!String.IsNullOrEmpty(node.InnerText))
                        {
                            App.GB.abilitazioneInWhiteList = node.InnerText;
                        }
                        else
                        {
                            App.GB.abilitazioneInWhiteList = "N";
                        }

                    }

                }

                Mouse.OverrideCursor = Cursors.Arrow;

                // The database update runs only after an "ok" esito, though an "intervallo" read
                // before a failing "esito" has already changed the global.
                if (result.Error == true) return result;

                DL_MV2JANAG dl = new DL_MV2JANAG();
                // An exception here is caught below and turns the result into an error even though
                // the server answered "ok".
                dl.updatePresenzaInWhiteList(App.GB.abilitazioneInWhiteList);


            }
            catch (Exception exp)
            {
                Mouse.OverrideCursor = Cursors.Arrow;

                // Returns at once, with the exception message after a blank line.
                result.ResultString = "Errore nella verifica della presenza in WhiteList, riprovare successivamente.\n\nErr. :  "  + exp.Message.ToString();
                result.Error = true;
                return result;
            }

            return result;

        }

    }

}
