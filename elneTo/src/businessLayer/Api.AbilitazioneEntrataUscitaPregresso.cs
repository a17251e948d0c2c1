/*
 * Two async checks ask a SOAP service about the current App.GB.ir, read flags from the XML reply
 * into shared App.GB fields, and save those fields through DL_MV2JANAG only when the reply carries
 * an esito of "ok". Each method starts from a default server-error result, clears it when an esito
 * node reads "ok", and stops scanning at the first esito that is not "ok". Failures come back in
 * the RequestResult rather than as exceptions. Every path that has started the request resets the
 * mouse cursor to the arrow before returning.
 */
using elneTo.core;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using static System.Net.Mime.MediaTypeNames;

namespace elneTo.businessLayer {
    internal partial class Api {
        /// <summary>
        /// Error comes back false only when the transport succeeded, the reply parsed and an esito
        /// node read "ok"; ResultString then is empty.
        /// </summary>
        public async Task<Request.RequestResult> VerificaAbilitazioneEntrataUscita() {
            Request.RequestResult result;

            result = new Request.RequestResult();
            result.ResultString = "";
            result.Ex = null;
            result.Error = false;
            try {
                var aa = new { ir = App.GB.ir };

                Request pr = new Request();
                Request.RequestResult r = await pr.SoapRequest(App.GB.url, App.GB.API_VERIFICA_ABILITAZIONE_ENTRATA_USCITA, aa, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                if (r.Error) {
                    Mouse.OverrideCursor = Cursors.Arrow;

                    result.ResultString = "Errore nella verifica della abilitazione di notifica di Entrata/Uscita\nControllare la connessione di rete.\n(" + r.ResultString + ")";
                    result.Error = true;
                    return result;
                } else {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, the parser does not fetch external resources that the
                    // reply's XML might reference.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(r.ResultString);

                    // Failure is presumed until an esito node reads "ok", so a reply with no esito
                    // element returns this generic message and nothing is persisted.
                    result.Error = true;
                    result.ResultString = "Errore dal Server, riprovare successivamente.";
                    foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes) {
                        if (node.Name.Equals("esito")) {
                            if (node.InnerText != "ok") {
                                Mouse.OverrideCursor = Cursors.Arrow;
                                result.ResultString = "Errore dal Server: " + node.InnerText;
                                result.Error = true;
                                // Breaking skips every later node, but nodes that came before the
                                // failing esito have already been written into App.GB.
                                break;
                            } else {
                                result.Error = false;
                                result.ResultString = "";
                            }
                        }

                        // An empty element maps to "N" (for example <presenza_autorizzazione/>
                        // gives "N"), while an absent element leaves App.GB's previous value
                        // unchanged.
                        if (node.Name.Equals("presenza_autorizzazione")) {
                            if (!string.IsNullOrEmpty(node.InnerText)) {
                                App.GB.abilitazioneEntrataUscita = node.InnerText;
                            } else {
                                App.GB.abilitazioneEntrataUscita = "N";
                            }
                        }
                        

                    }

                    Mouse.OverrideCursor = Cursors.Arrow;

                    // Returning here skips the database write, so App.GB can hold values from this
                    // reply that the store does not.
                    if (result.Error) {
                        return result;
                    }

                    // The value written is whatever App.GB holds after the scan, which may be a
                    // value from an earlier call if the reply lacked the element.
                    elneTo.dataLayer.DL_MV2JANAG mv = new elneTo.dataLayer.DL_MV2JANAG();
                    mv.updateAbilitazioneEntrataUscita(App.GB.abilitazioneEntrataUscita);

                }
            } catch (Exception) {
                // Malformed XML from LoadXml, a reply with no root element, and data-layer
                // exceptions all end here; Ex stays null and the message is fixed.
                Mouse.OverrideCursor = Cursors.Arrow;
                result.ResultString = "Errore nella verifica della abilitazione di notifica di Entrata/Uscita, riprovare successivamente.";
                result.Error = true;
            }
            return result;

        }


        /// <summary>
        /// Follows the same flow as VerificaAbilitazioneEntrataUscita but reads three values, the
        /// enabled flag and the start and end of the block, and saves them together.
        /// </summary>
        public async Task<Request.RequestResult> VerificaPregresso() {
            Request.RequestResult result;

            result = new Request.RequestResult();
            result.ResultString = "";
            result.Ex = null;
            result.Error = false;
            try {
                var aa = new { ir = App.GB.ir };

                Request pr = new Request();
                Request.RequestResult r = await pr.SoapRequest(App.GB.url, App.GB.API_VERIFICA_PREGRESSO, aa, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                if (r.Error) {
                    Mouse.OverrideCursor = Cursors.Arrow;

                    result.ResultString = "Errore nella verifica del pregresso.\nControllare la connessione di rete.\n(" + r.ResultString + ")";
                    result.Error = true;
                    return result;
                } else {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(r.ResultString);

                    result.Error = true;
                    result.ResultString = "Errore dal Server, riprovare successivamente.";
                    foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes) {
                        if (node.Name.Equals("esito")) {
                            if (node.InnerText != "ok") {
                                Mouse.OverrideCursor = Cursors.Arrow;
                                // Unlike the other check, the server's esito text is returned
                                // without any prefix.
                                result.ResultString = node.InnerText ?? "";
                                result.Error = true;
                                break;
                            } else {
                                result.Error = false;
                                result.ResultString = "";
                            }
                        }

                        // Empty maps to "N" as in the other check; the two dates below map empty
                        // to "" instead.
                        if (node.Name.Equals("abilitato")) {
                            if (!string.IsNullOrEmpty(node.InnerText)) {
                                App.GB.pregressoAbilitato = node.InnerText;
                            } else {
                                App.GB.pregressoAbilitato = "N";
                            }
                        }

                        // Dates are kept as the raw text from the reply, with no parsing or format
                        // check here.
                        if (node.Name.Equals("data_inizio_blocco")) {
                            if (!string.IsNullOrEmpty(node.InnerText)) {
                                App.GB.pregressoDataInizio = node.InnerText;
                            } else {
                                App.GB.pregressoDataInizio = "";
                            }
                        }

                        if (node.Name.Equals("data_fine_blocco")) {
                            if (!string.IsNullOrEmpty(node.InnerText)) {
                                App.GB.pregressoDataFine = node.InnerText;
                            } else {
                                App.GB.pregressoDataFine = "";
                            }
                        }


                    }

                    Mouse.OverrideCursor = Cursors.Arrow;

                    if (result.Error) {
                        return result;
                    }

                    elneTo.dataLayer.DL_MV2JANAG mv = new elneTo.dataLayer.DL_MV2JANAG();
                    // All three values are written in one call, including any that kept older
                    // App.GB values because their element was missing from the reply.
                    mv.updatePregresso(App.GB.pregressoAbilitato, App.GB.pregressoDataInizio, App.GB.pregressoDataFine);

                }
            } catch (Exception) {
                Mouse.OverrideCursor = Cursors.Arrow;
                // Any exception in the request, parsing or save produces this fixed message with
                // Error set to true.
                result.ResultString = "Errore nella verifica del residuo del titolo, riprovare successivamente.";
                result.Error = true;
            }
            return result;

        }

    }
}
