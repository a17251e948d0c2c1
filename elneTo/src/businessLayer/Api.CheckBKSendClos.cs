/*
 * Runs two startup checks against a SOAP service through core.Request, parses each XML reply, and
 * publishes the results into the shared App.GB state and the local data layer. CheckBK sends
 * device and version identifiers, walks the "esito" and "controllo" nodes, builds a numbered list
 * of messages for failed checks, and works out how many exits remain, setting App.GB.uscitaInibita
 * when none do. SendClos reads the remaining-title data and stores the expiry date, the remaining
 * days and the alert flag through DL_MV2JANAG. Both methods reset the mouse cursor to the arrow on
 * every return path and report failures through RequestResult.Error and ResultString instead of
 * throwing.
 */
using System;
using System.Threading.Tasks;
using System.Xml;
using System.Windows.Input;
using elneTo.businessLayer;

namespace elneTo.businessLayer {
    internal partial class Api {
        /// <summary>
        /// Ok stays true only while every "messaggio" reads "ok" and the VERSIONE_APP check passes.
        /// Error reflects the network call, the "esito" node or an exception.
        /// </summary>
        public async static Task<core.Request.RequestResult> CheckBK() {

            core.Request.RequestResult requestResult = new core.Request.RequestResult();

            requestResult.ResultString = "";
            requestResult.Ex = null;
            requestResult.Error = false;
            requestResult.Ok = true;

            // checkRequestComplete records that the latest "messaggio" was a failure. Only then
            // does the following "num_uscite_concesse" count. A value of -1 in
            // numeroUsciteAncoraConcesse means no count has been received yet.
            var checkRequestComplete = false;
            var uscitaInibita = false;
            var bloccante = false;
            var numeroUsciteAncoraConcesse = -1;

            try {

                String id_controllo = "";
                int quale_controllo = 1;

                dynamic requestObject = new { p1 = App.GB.chiaveHd, p2 = App.GB.ir, p3 = "W", p4 = "A_W" + App.GB.versioneSoftware, p5 = App.GB.versioneOS, p6 = App.GB.versioneDBspecie };

                var o = new core.Request();
                var postTask = o.SoapRequest(App.GB.url, App.GB.API_CONTROLLO_AVVIO, requestObject, TimeSpan.FromMilliseconds(App.GB.requestTimeout));

                // 3.0.27 - async
                core.Request.RequestResult result = await postTask;

                if (result.Error) {
                    Mouse.OverrideCursor = Cursors.Arrow;

                    requestResult.ResultString = "Errore durante la verifica dei controlli formali di partenza, controllare la connessione di rete.\n("
                            + result.ResultString + ")";
                    requestResult.Error = true;
                    return requestResult;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(result.ResultString);

                // The result starts as a failure. It is cleared only by an "esito" node reading
                // "ok", so a reply with no "esito" node is returned as a server error.
                requestResult.Error = true;
                requestResult.ResultString = "Errore dal Server.";

                // Nodes are handled in document order. A failing "esito" breaks the loop, which
                // skips any "controllo" nodes after it. Any that came before it were already
                // processed.
                foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes) {
                    if (node.Name.Equals("esito")) {
                        if (node.InnerText != "ok") {
                            requestResult.ResultString = "Errore nella verifica dei controlli formali di partenza, controllare che sia presente la connessione Internet.\n("
                                + result.ResultString + ")";

                            requestResult.Error = true;
                            break;
                        }

                        requestResult.Error = false;
                        requestResult.ResultString = "";
                    }

                    if (node.Name.Equals("controllo")) {
                        // Child order matters: "id_controllo" and "bloccante" must come before
                        // "messaggio", because that branch reads them. Neither is reset between
                        // "controllo" nodes, so a missing child keeps the previous node's value.
                        foreach (XmlNode intNode in node.ChildNodes) {
                            if (intNode.Name == "id_controllo")
                                id_controllo = intNode.InnerText;

                            if (intNode.Name == "bloccante") {
                                // 3.0.27
                                if (intNode.InnerText == "S") {
                                    bloccante = true;
                                }
                                else {
                                    bloccante = false;
                                }
                            }

                            if (intNode.Name == "messaggio") {

                                // Failed checks are numbered by post-increment. Two failures
                                // produce "1) text\n2) text\n".
                                if (intNode.InnerText != "ok") {
                                    requestResult.ResultString += String.Format("{0}) {1}\n"
                                        , quale_controllo++
                                        , intNode.InnerText
                                    );
                                    requestResult.Ok = false;

                                    checkRequestComplete = true;

                                    // A blocking failure pins the remaining count to 0. The -1
                                    // test below no longer applies, and later counts can only
                                    // lower it.
                                    if (bloccante)
                                        numeroUsciteAncoraConcesse = 0;
                                }
                                else {
                                    checkRequestComplete = false;
                                }

                                // versioneAggiornata changes only when a VERSIONE_APP check is
                                // present. Otherwise the earlier App.GB value is what gets
                                // persisted below.
                                if (id_controllo == "VERSIONE_APP") {
                                    if (intNode.InnerText == "ok") {
                                        App.GB.versioneAggiornata = "S";
                                    }
                                    else {
                                        App.GB.versioneAggiornata = "N";
                                        requestResult.Ok = false;
                                    }
                                }
                            }

                            if (intNode.Name == "num_uscite_concesse") {
                                // 3.0.17 - numero_uscite_rimanenti stampato solo se presente in risposta
                                if (!String.IsNullOrEmpty(intNode.InnerText) && checkRequestComplete) {
                                    if (numeroUsciteAncoraConcesse == -1)
                                        numeroUsciteAncoraConcesse = Int32.Parse(intNode.InnerText);

                                    if (Int32.Parse(intNode.InnerText) < numeroUsciteAncoraConcesse)
                                        numeroUsciteAncoraConcesse = Int32.Parse(intNode.InnerText);
                                }

                                // Cleared after every count node, so the next check's count is
                                // used only if its own message fails.
                                checkRequestComplete = false;
                            }
                        }
                    }
                }

                // Runs before the Error check, so the version flag is persisted even when "esito"
                // reported a failure.
                var dl = new dataLayer.DL_MV2JANAG();
                dl.updateAggiornamentoApp(App.GB.versioneAggiornata);

                Mouse.OverrideCursor = Cursors.Arrow;

                if (requestResult.Error)
                    return requestResult;
            }
            catch (Exception ex) {

                Mouse.OverrideCursor = Cursors.Arrow;

                requestResult.ResultString = "Errore nella verifica dei controlli formali di partenza, provare successivamente.\nErr.: " + ex.Message;
                requestResult.Error = true;

                return requestResult;
            }

            // No count at all (-1) or a count of zero inhibits exits. For example, -1 inhibits,
            // appends no count line and stores 0, while 3 allows exits and appends "= 3".
            if (numeroUsciteAncoraConcesse < 1)
                uscitaInibita = true;

            if (numeroUsciteAncoraConcesse > -1)
                requestResult.ResultString += String.Format("\nNumero di uscite ancora concesse = {0}", numeroUsciteAncoraConcesse);
            else
                numeroUsciteAncoraConcesse = 0;

            App.GB.numeroUsciteAncoraConcesse = numeroUsciteAncoraConcesse;
            App.GB.uscitaInibita = uscitaInibita;

            return requestResult;
        }
        /// <summary>
        /// testServer only changes the wording of the network-failure message. Parsing and
        /// persistence are the same either way.
        /// </summary>
        public async Task<core.Request.RequestResult> SendClos(bool testServer = false) {

            core.Request.RequestResult requestResult = new core.Request.RequestResult();

            requestResult.ResultString = "";
            requestResult.Ex = null;
            requestResult.Error = false;

            try {

                dynamic requestObject = new {
                    p1 = App.GB.ir
                };
                var o = new core.Request();

                var postTask = o.SoapRequest(App.GB.url, App.GB.API_VERIFICA_RESIDUO_TITOLO, requestObject, TimeSpan.FromMilliseconds(App.GB.requestTimeout));

                core.Request.RequestResult result = await postTask;

                if (result.Error) { 
                    Mouse.OverrideCursor = Cursors.Arrow;

                    if (testServer) {
                        requestResult.ResultString = "Errore durante il test di connessione con il Server.\nControllare la connessione di rete.\n("
                            + result.ResultString +
                            ")";
                    }
                    else {
                        requestResult.ResultString = "Errore nella verifica del residuo del titolo\nControllare la connessione di rete.\n("
                            + result.ResultString +
                            ")";
                    }

                    requestResult.Error = true;
                    return requestResult;
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(result.ResultString);

                // Same pessimistic default as CheckBK: without an "esito" of "ok" the generic
                // server error is returned.
                requestResult.Error = true;
                requestResult.ResultString = "Errore dal Server, riprovare successivamente.";

                foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes) {

                    if (node.Name.Equals("esito")) {
                        if (node.InnerText != "ok") {
                            Mouse.OverrideCursor = Cursors.Arrow;
                            // On a failed "esito", the server's own text becomes the message shown
                            // to the caller.
                            requestResult.ResultString = node.InnerText ?? "";

                            requestResult.Error = true;
                            break;
                        }

                        requestResult.Error = false;
                        requestResult.ResultString = "";
                    }

                    // These fields are copied into App.GB wherever they appear, even before
                    // "esito". Empty values become "n.d.", or "N" for the alert flag. Absent nodes
                    // leave the earlier App.GB values, which are then persisted.
                    if (node.Name.Equals("data_scadenza")) {
                        if (!String.IsNullOrEmpty(node.InnerText))
                            App.GB.residuoTitoloDataScadenza = node.InnerText;
                        else
                            App.GB.residuoTitoloDataScadenza = "n.d.";
                    }

                    if (node.Name.Equals("gg_residui")) {
                        if (!String.IsNullOrEmpty(node.InnerText))
                            App.GB.residuoTitoloGGResidui = node.InnerText;
                        else
                            App.GB.residuoTitoloGGResidui = "n.d.";
                    }

                    if (node.Name.Equals("invio_alert")) {
                        if (!String.IsNullOrEmpty(node.InnerText))
                            App.GB.residuoTitoloAlert = node.InnerText;
                        else
                            App.GB.residuoTitoloAlert = "N";
                    }
                }
                Mouse.OverrideCursor = Cursors.Arrow;

                // Unlike CheckBK, nothing is persisted when the reply reports an error.
                if (requestResult.Error) {
                    return requestResult;
                }

                var dl = new dataLayer.DL_MV2JANAG();
                dl.updateResiduoTitolo(App.GB.residuoTitoloDataScadenza, App.GB.residuoTitoloGGResidui, App.GB.residuoTitoloAlert);
            }
            catch (Exception) {
                Mouse.OverrideCursor = Cursors.Arrow;

                requestResult.ResultString = "Errore nella verifica del residuo del titolo, riprovare successivamente.";

                requestResult.Error = true;
                return requestResult;
            }

            return requestResult;
        }

    }
}
