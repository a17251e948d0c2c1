/*
 * Two SOAP calls ask the server about trip overlap and database versions, and turn its XML reply
 * into a Request.RequestResult. Each method first prepares a clean result. It then sends its
 * request through Request.SoapRequest with the global URL and timeout, and walks the child nodes
 * of the reply's root element. An "esito" node of "ok" clears the error, and any other value ends
 * with an error. The first method reports overlap through the "sovrapposizione" node, while the
 * second appends one version entry per "database" node to the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using elneTo.core;
using elneTo.dataLayer;

namespace elneTo.businessLayer
{
    partial class Api
    {
        /// <summary>
        /// The request carries the global ir value plus the section type and date-time exactly as
        /// passed. On success ResultString holds the server's overlap value, or "N" when that node
        /// is empty. On failure Error is true and ResultString holds a message meant for the user.
        /// </summary>
        public static async System.Threading.Tasks.Task<Request.RequestResult> cerca_data_ora_corsa(string data_ora_sezione, string tipo_sezione)
        {
            Request.RequestResult result = new Request.RequestResult();
            result.ResultString = "";
            result.Ex = null;
            result.Error = false;

            try
            {
                dynamic elements = new { ir = elneTo.App.GB.ir, tipo_sezione = tipo_sezione, data_ora_sezione = data_ora_sezione };
                Request.RequestResult requestResult = await new Request().SoapRequest(elneTo.App.GB.url, elneTo.App.GB.API_VERIFICA_SOVRAPPOSIZIONE_VIAGGI, elements, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                if (requestResult.Error)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    result.ResultString = "Errore nella verifica della sovrapposizione viaggi nel pregresso.\nControllare la connessione di rete.\n(" + requestResult.ResultString + ")";
                    result.Error = true;
                    return result;
                }
                else
                {
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(requestResult.ResultString);
                    // The error is preset here, so a reply with no esito node still reports
                    // failure with the generic server message. Only an "ok" esito clears it.
                    result.Error = true;
                    result.ResultString = "Errore dal Server, riprovare successivamente.";
                    foreach (XmlNode node in xd.DocumentElement.ChildNodes)
                    {
                        if (node.Name.Equals("esito"))
                        {
                            // A non-ok esito becomes the user message itself, and the loop stops,
                            // so any later nodes are ignored.
                            if (node.InnerText != "ok")
                            {
                                Mouse.OverrideCursor = Cursors.Arrow;
                                result.ResultString = node.InnerText ?? "";
                                result.Error = true;
                                break;
                            }
                            else
                            {
                                result.Error = false;
                                result.ResultString = "";
                            }
                        }
                        // This value survives only if the node comes after the esito node, because
                        // an ok esito resets ResultString to empty.
                        if (node.Name.Equals("sovrapposizione"))
                        {
                            if (!string.IsNullOrEmpty(node.InnerText))
                            {
                                result.ResultString = node.InnerText;
                            }
                            else
                            {
                                result.ResultString = "N";
                            }
                        }
                    }
                    // The cursor is reset on every exit path, including the error returns and the
                    // catch block.
                    Mouse.OverrideCursor = Cursors.Arrow;
                    if (result.Error)
                    {
                        return result;
                    }

                }

            }
            catch (Exception ex)
            {
                // The exception text is not passed on, so the user sees only this fixed message.
                Mouse.OverrideCursor = Cursors.Arrow;
                result.ResultString = "Errore nella verifica della sovrapposizione viaggi nel pregresso, riprovare successivamente.";
                result.Error = true;
            }

            return result;
        }

        /// <summary>
        /// Results are appended to the caller's listaDB, which is never cleared here, so entries
        /// from an earlier call remain. Error and message handling follow the same pattern as the
        /// overlap check.
        /// </summary>
        public async System.Threading.Tasks.Task<Request.RequestResult> verificaAggiornamenti(List<DL_MV2J_DB_VERSIONI.ListaDB> listaDB)
        {
            Request.RequestResult result = new Request.RequestResult();
            result.ResultString = "";
            result.Ex = null;
            result.Error = false;

            try
            {
                // These are declared outside the loop, so a database node that lacks id_db or
                // versione_db reuses the value from the previous node.
                string db_version = "";
                int versione_db = 0;
                dynamic elements = new { };
                // No parameters are sent; the empty anonymous object is passed as the request
                // elements.
                Request.RequestResult requestResult = await new Request().SoapRequest(elneTo.App.GB.url, elneTo.App.GB.API_CONTROLLO_VERSIONI_DB, elements, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
                if (requestResult.Error)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    result.ResultString = "Errore nella verifica delle versioni degli aggiornamenti, controllare che sia presente la connessione Internet.\n(" + requestResult.ResultString + ")";
                    result.Error = true;
                    return result;
                }
                else
                {
                    XmlDocument xd = new XmlDocument();
                    xd.LoadXml(requestResult.ResultString);
                    result.Error = true;
                    result.ResultString = "Errore dal Server, riprovare successivamente.";
                    foreach (XmlNode node in xd.DocumentElement.ChildNodes)
                    {
                        if (node.Name.Equals("esito"))
                        {
                            if (node.InnerText != "ok")
                            {
                                Mouse.OverrideCursor = Cursors.Arrow;
                                result.ResultString = "Errore dal Server: " + node.InnerText;
                                result.Error = true;
                                // This returns at once, and any database entries appended before
                                // this esito stay in listaDB.
                                return result;
                            }
                            else
                            {
                                result.Error = false;
                                result.ResultString = "";
                            }
                        }
                        if (node.Name.Equals("database"))
                        {
                            foreach (XmlNode childNode in node.ChildNodes)
                            {
                                if (childNode.Name == "id_db")
                                    db_version = childNode.InnerText;
                                if (childNode.Name == "versione_db")
                                {
                                    if (!string.IsNullOrEmpty(childNode.InnerText))
                                    {
                                        // A non-numeric version such as "abc" makes TryParse set
                                        // versione_db to 0, while "12" gives 12.
                                        Int32.TryParse(childNode.InnerText, out versione_db);
                                    }
                                }
                            }
                            // aggiungo il resultset alla lista [listaDB]
                            listaDB.Add(new DL_MV2J_DB_VERSIONI.ListaDB() { iddb = db_version, versione = versione_db });

                        }
                    }
                    Mouse.OverrideCursor = Cursors.Arrow;
                    if (result.Error)
                    {
                        return result;
                    }

                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                // Unlike the overlap check, this message shows the exception text in brackets.
                result.ResultString = "Errore nella verifica delle versioni degli aggiornamenti, provare successivamente.\n\n(" + ex.Message + ")";
                result.Error = true;
                return result;
            }

            return result;
        }

    }
}
