/*
 * Downloads the FAO zone table and the FAO/GSA zone table from a SOAP service and rebuilds the
 * matching local tables through DL_MV2J_FAO. AggiornaFAO and AggiornaGSA follow the same path:
 * send a request with no parameters, load the reply as XML, and walk the root element's children.
 * When an 'esito' child reads 'ok', the local table is cleared; each 'elemento_db' child becomes a
 * list entry, and the list is inserted only if no error is still set after the loop. Progress text
 * goes to the given BackgroundWorker, and any exception becomes an error result.
 */
using elneTo.core;
using elneTo.dataLayer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml;

namespace elneTo.businessLayer
{
	internal partial class Api
	{
		/// <summary>
		/// Error ends false only when 'esito' is exactly 'ok', deleteFao does not return true, and
		/// the insert throws nothing; every other outcome returns Error true with an Italian
		/// message.
		/// </summary>
		public async Task<Request.RequestResult> AggiornaFAO(BackgroundWorker bgw)
		{
			Request.RequestResult result = new Request.RequestResult();
			result.ResultString = "";
			result.Ex = null;
			result.Error = false;
			Mouse.OverrideCursor = Cursors.Wait;
			bgw.ReportProgress(0, "Connessione in corso, attendere...");
			try
			{
				DL_MV2J_FAO dlFao = new DL_MV2J_FAO();
				List<DL_MV2J_FAO.ListaFao> listaFao = new List<DL_MV2J_FAO.ListaFao>();
				string codice = "";
				string area = "";
				string subarea = "";
				string division = "";
				string subdivision = "";
				string unit = "";
				string descrizione = "";
				string flagSovranita = "";
				int versioneDb = 0;
				// An empty anonymous object, so the SOAP call carries no parameters.
				dynamic parametri = new { };
				Request request = new Request();
				// requestTimeout is read as milliseconds.
				Request.RequestResult risposta = await request.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_ZONE_FAO, parametri, TimeSpan.FromMilliseconds((double)App.GB.requestTimeout));
				if (risposta.Error)
				{
					Mouse.OverrideCursor = Cursors.Arrow;
					result.ResultString = "Errore nell'aggiornamento delle Zone FAO, controllare che sia presente la connessione Internet.\n(" + risposta.ResultString + ")";
					result.Error = true;
					return result;
				}
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(risposta.ResultString);
				// Counts every child of the root, not only 'elemento_db'; a reply with 'esito',
				// 'versione_db' and 10 elements shows progress out of 12.
				int totale = xml.DocumentElement.ChildNodes.Count;
				int contatore = 0;
				// Preset to failure so a reply with no 'esito' node returns this generic message
				// and writes nothing, even if elements were collected.
				result.Error = true;
				result.ResultString = "Errore dal Server, riprovare successivamente.";
				foreach (XmlNode xmlNode in xml.DocumentElement.ChildNodes)
				{
					contatore++;
					// Reset for every node so an element lacking a child gets an empty string
					// instead of the previous element's value.
					codice = "";
					area = "";
					subarea = "";
					division = "";
					subdivision = "";
					unit = "";
					descrizione = "";
					flagSovranita = "";
					if (xmlNode.Name.Equals("esito"))
					{
						// Any text other than exactly 'ok' stops the loop and returns the server's
						// text.
						if (xmlNode.InnerText != "ok")
						{
							Mouse.OverrideCursor = Cursors.Arrow;
							result.ResultString = "Errore dal Server: " + xmlNode.InnerText;
							result.Error = true;
							break;
						}
						result.Error = false;
						result.ResultString = "";
						// The table is cleared here, before the collected list is inserted after
						// the loop; a true return is treated as failure and stops the loop.
						if (dlFao.deleteFao())
						{
							result.ResultString = "Impossibile aggiornare le Zone FAO, riprovare successivamente.";
							result.Error = true;
							break;
						}
					}
					if (xmlNode.Name.Equals("versione_db") && !string.IsNullOrEmpty(xmlNode.InnerText))
					{
						// Non-numeric text makes int.Parse throw, which lands in the catch below.
						versioneDb = int.Parse(xmlNode.InnerText);
					}
					if (xmlNode.Name.Equals("elemento_db"))
					{
						// Child names are matched exactly; unknown children are ignored, and a
						// repeated name keeps its last value.
						foreach (XmlNode xmlNode2 in xmlNode.ChildNodes)
						{
							if (xmlNode2.Name == "code")
							{
								codice = xmlNode2.InnerText;
							}
							if (xmlNode2.Name == "area")
							{
								area = xmlNode2.InnerText;
							}
							if (xmlNode2.Name == "subarea")
							{
								subarea = xmlNode2.InnerText;
							}
							if (xmlNode2.Name == "division")
							{
								division = xmlNode2.InnerText;
							}
							if (xmlNode2.Name == "subdivision")
							{
								subdivision = xmlNode2.InnerText;
							}
							if (xmlNode2.Name == "unit")
							{
								unit = xmlNode2.InnerText;
							}
							if (xmlNode2.Name == "descrizione")
							{
								descrizione = xmlNode2.InnerText;
							}
							if (xmlNode2.Name == "flag_sovranita")
							{
								flagSovranita = xmlNode2.InnerText;
							}
						}
						listaFao.Add(new DL_MV2J_FAO.ListaFao
						{
							codice = codice,
							fa = area,
							sa = subarea,
							id = division,
							sd = subdivision,
							ui = unit,
							descrizione = descrizione,
							flag_sovranita = flagSovranita
						});
					}
					// descrizione is empty for nodes other than 'elemento_db', since it was reset
					// above.
					bgw.ReportProgress(0, "Aggiorna Zone FAO " + contatore.ToString() + " di " + totale.ToString() + " (" + descrizione + ")");
				}
				Mouse.OverrideCursor = Cursors.Arrow;
				bgw.ReportProgress(0, "Completato");
				// Errors set in the loop return here, before anything is inserted.
				if (result.Error)
				{
					return result;
				}
				Mouse.OverrideCursor = Cursors.Wait;
				bgw.ReportProgress(0, "Aggiorna DB, attendere...");
				// An exception from the insert reaches the catch; otherwise Error keeps the false
				// set at 'esito'.
				dlFao.inserisciFao(listaFao);
				Mouse.OverrideCursor = Cursors.Arrow;
				bgw.ReportProgress(0, "Completato");
				return result;
			}
			catch (Exception ex)
			{
				// Also catches malformed XML and a missing root element, since DocumentElement is
				// then null.
				Mouse.OverrideCursor = Cursors.Arrow;
				result.ResultString = "Errore durante il recupero dei dati, provare successivamente.\n\n(" + ex.Message + ")";
				result.Error = true;
			}
			return result;
		}

		/// <summary>
		/// Same flow as AggiornaFAO, for code_gsa/codice_fao pairs, using deleteFaoGsa and
		/// inserisciFaoGsa.
		/// </summary>
		public async Task<Request.RequestResult> AggiornaGSA(BackgroundWorker bgw)
		{
			Request.RequestResult result = new Request.RequestResult();
			result.ResultString = "";
			result.Ex = null;
			result.Error = false;
			Mouse.OverrideCursor = Cursors.Wait;
			bgw.ReportProgress(0, "Connessione in corso, attendere...");
			try
			{
				DL_MV2J_FAO dlFao = new DL_MV2J_FAO();
				List<DL_MV2J_FAO.ListaFaoGsa> listaFaoGsa = new List<DL_MV2J_FAO.ListaFaoGsa>();
				string codeGsa = "";
				string codiceFao = "";
				int versioneDb = 0;
				dynamic parametri = new { };
				Request request = new Request();
				Request.RequestResult risposta = await request.SoapRequest(App.GB.url, App.GB.API_AGGIORNA_ZONE_FAO_GSA, parametri, TimeSpan.FromMilliseconds((double)App.GB.requestTimeout));
				if (risposta.Error)
				{
					Mouse.OverrideCursor = Cursors.Arrow;
					result.ResultString = "Errore nell'aggiornamento delle Zone FAO/GSA, controllare che sia presente la connessione Internet.\n(" + risposta.ResultString + ")";
					result.Error = true;
					return result;
				}
				XmlDocument xml = new XmlDocument();
				xml.LoadXml(risposta.ResultString);
				int totale = xml.DocumentElement.ChildNodes.Count;
				int contatore = 0;
				// Preset to failure, as in AggiornaFAO, so a reply with no 'esito' node writes
				// nothing.
				result.Error = true;
				result.ResultString = "Errore dal Server, riprovare successivamente.";
				foreach (XmlNode xmlNode in xml.DocumentElement.ChildNodes)
				{
					contatore++;
					codeGsa = "";
					codiceFao = "";
					if (xmlNode.Name.Equals("esito"))
					{
						if (xmlNode.InnerText != "ok")
						{
							Mouse.OverrideCursor = Cursors.Arrow;
							result.ResultString = "Errore dal Server: " + xmlNode.InnerText;
							result.Error = true;
							break;
						}
						result.Error = false;
						result.ResultString = "";
						// As in AggiornaFAO, a true return stops the loop as a failure.
						if (dlFao.deleteFaoGsa())
						{
							result.ResultString = "Impossibile aggiornare le Zone FAO/GSA, riprovare successivamente.";
							result.Error = true;
							break;
						}
					}
					if (xmlNode.Name.Equals("versione_db") && !string.IsNullOrEmpty(xmlNode.InnerText))
					{
						versioneDb = int.Parse(xmlNode.InnerText);
					}
					if (xmlNode.Name.Equals("elemento_db"))
					{
						foreach (XmlNode xmlNode2 in xmlNode.ChildNodes)
						{
							if (xmlNode2.Name == "code_gsa")
							{
								codeGsa = xmlNode2.InnerText;
							}
							if (xmlNode2.Name == "codice_fao")
							{
								codiceFao = xmlNode2.InnerText;
							}
						}
						// The 'codice_fao' text is stored in the code_fao field.
						listaFaoGsa.Add(new DL_MV2J_FAO.ListaFaoGsa
						{
							code_gsa = codeGsa,
							code_fao = codiceFao
						});
					}
					bgw.ReportProgress(0, "Aggiorna Zone FAO/GSA " + contatore.ToString() + " di " + totale.ToString() + " (" + codeGsa + ")");
				}
				Mouse.OverrideCursor = Cursors.Arrow;
				bgw.ReportProgress(0, "Completato");
				if (result.Error)
				{
					return result;
				}
				bgw.ReportProgress(0, "Aggiorna DB, attendere...");
				// Runs only when 'esito' was 'ok' and the delete did not return true.
				dlFao.inserisciFaoGsa(listaFaoGsa);
				bgw.ReportProgress(0, "Completato");
				return result;
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = Cursors.Arrow;
				result.ResultString = "Errore durante il recupero dei dati, provare successivamente.\n\n(" + ex.Message + ")";
				result.Error = true;
			}
			return result;
		}
	}
}
