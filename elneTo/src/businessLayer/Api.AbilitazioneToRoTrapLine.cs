/*
 * Asks a SOAP service whether the holder identified by App.GB.ir has a bluefin tuna fishing
 * licence or a trap line licence, caches the returned flag in App.GB and, on success, stores it
 * through DL_MV2JANAG. Both methods follow the same path: build a one-field parameter object,
 * await core.Request.SoapRequest, parse the XML reply, scan the root's children for "esito" and
 * "presenza_autorizzazione", then write locally only if the outcome was "ok". Failures are
 * reported in the returned RequestResult instead of being thrown. Every exit path resets the WPF
 * mouse cursor to the arrow.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Xml;


namespace elneTo.businessLayer
{
    partial class Api
    {
        // Licenza di pesca del Tonno Rosso
        public static async System.Threading.Tasks.Task<core.Request.RequestResult> ApiVerificaAbilitazioneToRoToRo()
        {
            // The result starts as a success with an empty message, and each failure path
            // overwrites it.
            core.Request.RequestResult _rRes = new core.Request.RequestResult();
            _rRes.ResultString = "";
            _rRes.Ex = null;
            _rRes.Error = false;
            try
            {
                dynamic param = new
                {
                    ir = App.GB.ir
                };

                core.Request r = new core.Request();
                // App.GB.requestTimeout is read as milliseconds, so a value of 30000 gives a
                // 30-second limit.
                core.Request.RequestResult res = await r.SoapRequest(App.GB.url, App.GB.API_VERIFICA_ABILITAZIONE_TONNO_ROSSO, param, TimeSpan.FromMilliseconds(App.GB.requestTimeout));

                // Transport failure returns before any XML parsing, and the service's own message
                // is appended in brackets.
                if (res.Error)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    _rRes.ResultString = "Errore nella verifica della licenza di pesca del Tonno Rosso\nControllare la connessione di rete.\n(" + res.ResultString + ")";
                    _rRes.Error = true;
                    return _rRes;
                }

                XmlDocument doc = new XmlDocument();
                // A malformed reply makes LoadXml throw, which the catch below turns into the
                // generic licence error.
                doc.LoadXml(res.ResultString);


                // Pessimistic default: only an "esito" child equal to "ok" clears it, so a reply
                // with no "esito" element is reported as a server error.
                _rRes.Error = true;
                _rRes.ResultString = "Errore dal Server, riprovare successivamente.";
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (node.Name.Equals("esito"))
                    {
                        // A non-"ok" outcome stops the scan, so a "presenza_autorizzazione" after
                        // it is never read, while one before it has already changed
                        // App.GB.abilitazioneTonnoRosso.
                        if (node.InnerText != "ok")
                        {
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            _rRes.ResultString = "Errore dal Server: " + node.InnerText;
                            _rRes.Error = true;
                            break;
                        }
                        else
                        {
                            _rRes.Error = false;
                            _rRes.ResultString = "";
                        }
                    }

                    if (node.Name.Equals("presenza_autorizzazione"))
                    {
                        // An empty or self-closing element such as <presenza_autorizzazione/> is
                        // stored as "N".
                        if (!String.IsNullOrEmpty(node.InnerText))
                        {
                            App.GB.abilitazioneTonnoRosso = node.InnerText;
                        }
                        else
                        {
                            App.GB.abilitazioneTonnoRosso = "N";
                        }
                    }

                }

                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                // The database is updated only after an "ok" outcome, and if the reply had no
                // "presenza_autorizzazione" the previous App.GB value is written unchanged.
                if (_rRes.Error) return _rRes;

                //aggiorno l'autorizzazione di pesca del Tonno Rosso
                dataLayer.DL_MV2JANAG janag = new dataLayer.DL_MV2JANAG();

                janag.updateAbilitazioneTonnoRosso(App.GB.abilitazioneTonnoRosso);
            }

            catch (Exception ex)
            {
                // This also catches failures from the SOAP call and the database update, and the
                // exception is not copied into Ex, so callers only get the fixed message.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                _rRes.ResultString = "Errore nella verifica della licenza di pesca Tonno Rosso, riprovare successivamente.";
                _rRes.Error = true;
            }

            return _rRes;

        }



        // Licenza di utilizzo della Trap Line
        public async System.Threading.Tasks.Task<core.Request.RequestResult> ApiVerificaAbilitazioneTrapLine()
        {
            // Same flow as the tuna check but as an instance method, reading and writing
            // App.GB.abilitazioneTrapLine and the trap line endpoint.
            core.Request.RequestResult _rRes = new core.Request.RequestResult();
            _rRes.ResultString = "";
            _rRes.Ex = null;
            _rRes.Error = false;
            try
            {
                dynamic param = new
                {
                    ir = App.GB.ir
                };

                core.Request r = new core.Request();
                core.Request.RequestResult res = await r.SoapRequest(App.GB.url, App.GB.API_VERIFICA_ABILITAZIONE_TRAPLINE, param, TimeSpan.FromMilliseconds(App.GB.requestTimeout));

                if (res.Error)
                {
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    _rRes.ResultString = "Errore nella verifica della licenza di utilizzo della Trap Line\nControllare la connessione di rete.\n(" + res.ResultString + ")";
                    _rRes.Error = true;
                    return _rRes;
                }

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(res.ResultString);


                // As above, the result stays an error unless an "esito" of "ok" is found.
                _rRes.Error = true;
                _rRes.ResultString = "Errore dal Server, riprovare successivamente.";
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (node.Name.Equals("esito"))
                    {
                        // Breaking here leaves any later "presenza_autorizzazione" unread.
                        if (node.InnerText != "ok")
                        {
                            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            _rRes.ResultString = "Errore dal Server: " + node.InnerText;
                            _rRes.Error = true;
                            break;
                        }
                        else
                        {
                            _rRes.Error = false;
                            _rRes.ResultString = "";
                        }
                    }

                    if (node.Name.Equals("presenza_autorizzazione"))
                    {
                        // An empty value becomes "N", matching the tuna licence handling.
                        if (!String.IsNullOrEmpty(node.InnerText))
                        {
                            App.GB.abilitazioneTrapLine = node.InnerText;
                        }
                        else
                        {
                            App.GB.abilitazioneTrapLine = "N";
                        }
                    }

                }

                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                // No database write happens on a server error, although
                // App.GB.abilitazioneTrapLine may already hold the new value.
                if (_rRes.Error) return _rRes;

                //aggiorno l'autorizzazione all'uso della trapline
                dataLayer.DL_MV2JANAG janag = new dataLayer.DL_MV2JANAG();

                janag.updateAbilitazioneTrapLine(App.GB.abilitazioneTrapLine);

            }
            catch (Exception ex)
            {
                // Covers parse, request and database exceptions alike with one fixed message.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                _rRes.ResultString = "Errore nella verifica della licenza di utilizzo della Trap Line, riprovare successivamente.";
                _rRes.Error = true;
            }

            return _rRes;

        }
    }
}
