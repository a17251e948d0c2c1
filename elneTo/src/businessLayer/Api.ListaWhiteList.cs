/*
 * Sends the current App.GB.ir as USER_NAME to a SOAP white-list endpoint and parses the XML reply.
 * A successful reply stores the presence flag in App.GB.abilitazioneInWhiteList and then writes it
 * through DL_MV2JANAG. Failures come back inside the RequestResult and are not thrown. Each return
 * path first resets the mouse cursor to the arrow.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml;

using log4net;

using elneTo.core;
using elneTo.dataLayer;

namespace elneTo.businessLayer {
	partial class Api {
		public async Task<Request.RequestResult> getListaWhiteList(){
			Request.RequestResult res = new Request.RequestResult();
			res.ResultString = "";
			res.Ex           = null;
			res.Error        = false;

            try

            {

                dynamic parameters = new
                {
                    USER_NAME = App.GB.ir
                };

                Request req = new Request();
                Request.RequestResult reqRes = await req.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_WHITELIST, parameters, TimeSpan.FromMilliseconds(App.GB.requestTimeout));

                if (reqRes.Error) {

                    Mouse.OverrideCursor = Cursors.Arrow;

                    res.ResultString = "Errore nella verifica della presenza in WhiteList, controllare che sia presente la connessione Internet." + "\n" + "(" + reqRes.ResultString + ")";
                    res.Error        = true;
                    return res;
                }

                XmlDocument myResponse = new XmlDocument();
                myResponse.LoadXml(reqRes.ResultString);

                // Failure is the default, so a reply with no "esito" element is reported as a
                // server error; only an "esito" of exactly "ok" clears it.
                res.Error        = true;
                res.ResultString = "Errore dal Server, riprovare successivamente.";

                foreach (XmlNode node in myResponse.DocumentElement.ChildNodes)
                {

                    if (node.Name.Equals("esito"))
                    {

                        // The comparison is exact and case-sensitive, so "OK" or " ok" also
                        // returns here with the server's text.
                        if (node.InnerText != "ok")
                        {

                            Mouse.OverrideCursor = Cursors.Arrow;

                            res.ResultString = "Errore dal Server: " + node.InnerText;
                            res.Error        = true;
                            return res;
                        }

                        res.Error        = false;
                        res.ResultString = "";
                    }

                    // The global is set as soon as this element is read. If it comes before an
                    // "esito" that fails, App.GB still changes but the database write below is
                    // skipped. An empty value becomes "N", and a missing element leaves the
                    // previous value.
                    if (node.Name.Equals("presenza_in_white_list"))
                    {

                        if (!String.IsNullOrEmpty(node.InnerText))
                        {
                            App.GB.abilitazioneInWhiteList = node.InnerText;
                        }
                        else {
                            App.GB.abilitazioneInWhiteList = "N";
                        }
                    }
                }

                Mouse.OverrideCursor = Cursors.Arrow;

                if (res.Error) {
                    return res;
                }

                // This line is reached only after an "ok" esito. An exception from the database
                // write lands in the catch below.
                DL_MV2JANAG myJanag = new DL_MV2JANAG();
                myJanag.updatePresenzaInWhiteList(App.GB.abilitazioneInWhiteList);

            }
            catch (Exception ex)

            {

                // This also catches LoadXml failures, for example when the body is not well-formed
                // XML, and a null DocumentElement.
                Mouse.OverrideCursor = Cursors.Arrow;

                res.ResultString = "Errore nella verifica della presenza in WhiteList, riprovare successivamente." + "\n\n" + "Err. :  " + ex.Message.ToString();
                res.Error        = true;
                return res;
            }

            return res;
		}
	}

}
