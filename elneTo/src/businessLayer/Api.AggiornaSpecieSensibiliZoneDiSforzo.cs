/*
 * Two async methods each send a SOAP request with no parameters, parse the XML reply and apply it
 * locally. aggiornaDBspecieSensibili rebuilds the sensitive-species table from the reply's
 * elemento_db entries and saves the reply's versione_db under "SPECIESENS".
 * aggiornaTracciaturaZoneDiSforzoTonnoRosso copies tracciatura_abilitata into App.GB and writes it
 * to the database. Both treat the reply as failed until an "esito" child reading "ok" is seen, and
 * report the outcome through the returned RequestResult's Error and ResultString.
 */
using elneTo.core;
using elneTo.dataLayer;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using static elneTo.dataLayer.DL_ZONE_DI_SFORZO;

namespace elneTo.businessLayer
{
	partial class Api
	{

		/// <summary>
		/// Reports progress through bgw and shows its own message boxes on success and on
		/// exceptions. The caller reads the outcome from response.Error.
		/// </summary>
		public async Task<Request.RequestResult> aggiornaDBspecieSensibili(BackgroundWorker bgw)
		{
			Request.RequestResult response = new Request.RequestResult();
			Request.RequestResult postRT = new Request.RequestResult();
			postRT.ResultString = "";
			postRT.Ex = null;
			postRT.Error = false;

			// The wait cursor is reset to Arrow on every exit: transport error, after the loop,
			// and in the catch.
			Mouse.OverrideCursor = Cursors.Wait;
			bgw.ReportProgress(0, "Connessione in corso, attendere...");

			try
			{
				DL_MV2JSPECSENS tabInsSpecie = new DL_MV2JSPECSENS();
				DL_MV2J_DB_VERSIONI tabVers = new DL_MV2J_DB_VERSIONI();

				int newVersion = 0;

				//----------------------------------------
				//Chiamata a Web per aggiornamento DB Specie
				//----------------------------------------
				dynamic objUpdateDBSpecie = new { };
				Request reqDBSpecie = new Request();
				postRT = await reqDBSpecie.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_SPECIE_SENSIBILI, objUpdateDBSpecie, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
				// On a transport error it returns before any table is touched, with the request's
				// own text appended to the message.
				if (postRT.Error)
				{
					Mouse.OverrideCursor = Cursors.Arrow;

					response.ResultString = "Errore nell'aggiornamento delle Specie Sensibili, controllare che sia presente la connessione Internet.\n(" + postRT.ResultString + ")";
					response.Error = true;
					return response;
				}
				//----------------------------------------

				XmlDocument xmlSpecie = new XmlDocument();
				// Malformed XML makes LoadXml throw, which is handled by the catch below.
				xmlSpecie.LoadXml(postRT.ResultString);

				// tot counts every child of the root, not only species. If the reply lists esito,
				// versione_db and three elemento_db in that order, the first species shows "3 di
				// 5".
				int tot = xmlSpecie.DocumentElement.ChildNodes.Count;
				int cont = 0;

				//Inizializzo l'errore, se viene restitutito questo errore allora Errore dal server ma non ritorna nulla
				response.Error = true;
				// Error starts as true, so a reply with no esito node is reported as a server
				// error and the version row is left alone.
				response.ResultString = "Errore dal Server, riprovare successivamente.";

				foreach (XmlNode xnode in xmlSpecie.DocumentElement.ChildNodes)
				{
					cont++;
					// The table is cleared only when esito is "ok". Species nodes placed before
					// esito would be inserted and then deleted.
					if (xnode.Name.Equals("esito"))
					{
						if (xnode.InnerText != "ok")
						{
							Mouse.OverrideCursor = Cursors.Arrow;
							response.ResultString = "Errore dal Server: " + xnode.InnerText;
							response.Error = true;
							break;
						}
						else
						{
							response.Error = false;
							response.ResultString = "";

							//Cancello la tabella delle specie sensibili
							if (tabInsSpecie.delete())
							{
								MessageBoxEx.Show("Impossibile aggiornare le Specie Sensibili, riprovare successivamente.", "Aggiornamento Specie", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");
								response.Error = true;
								break;
							}
						}
					}

					if (xnode.Name.Equals("versione_db"))
					{
						// Non-numeric text makes Int32.Parse throw into the catch. Empty text
						// leaves newVersion at 0.
						if (!String.IsNullOrEmpty(xnode.InnerText)) newVersion = Int32.Parse(xnode.InnerText);
					}

					if (xnode.Name.Equals("elemento_db"))
					{
						// Child nodes that are missing leave Specie's defaults in place.
						// DataFineValidita is set only from non-empty text.
						Specie s = new Specie();
						foreach (XmlNode xnode1 in xnode.ChildNodes)
						{
							if (xnode1.Name == "codi_spec") s.Code = xnode1.InnerText;
							if (xnode1.Name == "name_scient") s.NameScient = xnode1.InnerText;
							if (xnode1.Name == "name_ingl") s.NameIngl = xnode1.InnerText;
							if (xnode1.Name == "desc_spec") s.Name = xnode1.InnerText;
							if (xnode1.Name == "fine_validita")
							{
								if (!String.IsNullOrEmpty(xnode1.InnerText)) s.DataFineValidita = xnode1.InnerText;
							}
						}
						bgw.ReportProgress(0, "Aggiorna Specie Sensibili" + cont + " di " + tot +" (" + s.Name + ")");
						// Inserts happen whether or not an "ok" esito has been seen yet.
						tabInsSpecie.inserisciCodiceSpec(s);
					}
				}

				Mouse.OverrideCursor = Cursors.Arrow;
				bgw.ReportProgress(0, "Completato");
				// An empty selectID result means no version row exists yet, so one is inserted;
				// otherwise the row is updated. "False" is passed in both cases.
				if (response.Error == false)
				{

					bgw.ReportProgress(0, "Aggiorna versioni, attendere...");
					//inserisco nel database la versione delle specie sensibili
					string retVal = tabVers.selectID("SPECIESENS");
					if (String.IsNullOrEmpty(retVal))
						tabVers.insert("SPECIESENS", newVersion, "False");
					else
						tabVers.update("SPECIESENS", newVersion, "False");

					MessageBoxEx.Show("Operazione  effettuata con successo", "Aggiornamento Specie", MessageBoxButton.OK, MessageBoxImage.Information, TextAlignment.Center, "", "", "");
					// Clears the global flag only after the version row has been written.
					App.GB.aggiornaDBspecieSens = false;

				}
			}
			catch (Exception e)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
				// ResultString keeps whatever value it had before the exception, so callers should
				// rely on Error.
				MessageBoxEx.Show("Errore durante il recupero dei dati, provare successivamente.\n\n(" + e.Message + ")", "Aggiornamento Specie", MessageBoxButton.OK, MessageBoxImage.Error, TextAlignment.Center, "", "", "");
				response.Error = true;
			}

			return response;
		}




		/// <summary>
		/// Unlike the species update, this method shows no message boxes and reports nothing
		/// through bgw. Every failure is returned in ResultString.
		/// </summary>
		public async Task<Request.RequestResult> aggiornaTracciaturaZoneDiSforzoTonnoRosso(BackgroundWorker bgw)
		{
			Request.RequestResult response = new Request.RequestResult();
			Request.RequestResult postRT = new Request.RequestResult();
			postRT.ResultString = "";
			postRT.Ex = null;
			postRT.Error = false;

			

			try
			{
				
				//----------------------------------------
				//Chiamata a Web per aggiornamento tracciatura Zone Di Sforzo
				//----------------------------------------
				dynamic parametri = new { };
				Request request = new Request();
				postRT = await request.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_ZONESFORZOTR, parametri, TimeSpan.FromMilliseconds(App.GB.requestTimeout));
				if (postRT.Error)
				{
					Mouse.OverrideCursor = Cursors.Arrow;

					response.ResultString = "Errore nell'aggiornamento della tracciatura Zone Di Sforzo per il Tonno Rosso, controllare che sia presente la connessione Internet.\n(" + postRT.ResultString + ")";
					response.Error = true;
					return response;
				}
				//----------------------------------------

				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(postRT.ResultString);

				//Inizializzo l'errore, se viene restitutito questo errore allora Errore dal server ma non ritorna nulla
				response.Error = true;
				response.ResultString = "Errore dal Server, riprovare successivamente.";

				foreach (XmlNode xnode in xmlDoc.DocumentElement.ChildNodes)
				{
					if (xnode.Name.Equals("esito"))
					{
						if (xnode.InnerText != "ok")
						{
							Mouse.OverrideCursor = Cursors.Arrow;
							response.ResultString = "Errore dal Server: " + xnode.InnerText;
							response.Error = true;
							break;
						}
						else
							{
								response.Error = false;
								response.ResultString = "";
							}
					}

					// Empty flag text is stored as "N". If the node is absent, App.GB keeps its
					// previous value. The global is set during the loop, before the esito check
					// below.
					if (xnode.Name.Equals("tracciatura_abilitata"))
					{
						if (!String.IsNullOrEmpty(xnode.InnerText))
						{
							App.GB.abilitazioneTracciaturaZSTonnoRosso = xnode.InnerText;
						}
						else
						{
							App.GB.abilitazioneTracciaturaZSTonnoRosso = "N";
						}
						
					}
				}

				Mouse.OverrideCursor = Cursors.Arrow;

				// The database is written only when an "ok" esito was found and not overridden.
				if (response.Error)
				{
					
					return response;
				}
				//Aggiorna l'abilitazione della tracciatura
				DL_MV2JANAG tabTracZST = new DL_MV2JANAG();

				// Writes the current App.GB value, which may be the earlier one if the reply
				// lacked tracciatura_abilitata.
				tabTracZST.updateTracciaturaTonnoRosso(App.GB.abilitazioneTracciaturaZSTonnoRosso);

				
			}
			catch (Exception e)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
				// Any exception, such as malformed XML, is returned as an error carrying the
				// exception message.
				response.ResultString = "Errore durante il recupero dei dati, provare successivamente.\n\n(" + e.Message + ")";
				response.Error = true;
			}

			return response;
		}



	}
}
