using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GiornaleBordoWinServ;
using Xunit;

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// Queued declarations sent by the running service through the Thrane stand-in terminal, and
    /// the parsing of the terminal's replies.
    /// </summary>
    public class ThraneTests
    {
        /// <summary>
        /// Returns an environment the caller disposes, with settings written and the terminal
        /// running but the service not yet started.
        /// </summary>
        private static AmbienteServizio Ambiente(string opzioniTerminale)
        {
            var amb = new AmbienteServizio();
            AmbienteServizio.ScriviImpostazioni(Path.Combine(amb.Cartella, "GiornaleDiBordoLogic.dll.config"),
                new Dictionary<string, string> { { "ThraneCOMName", Path.Combine(amb.Cartella, "thrane") } });
            amb.AvviaTerminale("thrane", opzioniTerminale);
            return amb;
        }

        [Fact]
        public void IlFlussoVieneCaricatoTrasmessoAllaCoppiaLesSacESegnatoInviato()
        {
            using (var amb = Ambiente("--signal 5 --sat 2"))
            {
                int id = amb.AccodaFlusso("<MSG><DT>RIENTRO</DT></MSG>", TipoTrasporto.SATELLITARE_THRANE);
                amb.AvviaServizio();
                Assert.True(AmbienteServizio.Attendi(() => AmbienteServizio.Intero(amb.Flusso(id), "CONFERMA_INVIO") == 1, 90), amb.LogTerminale("thrane"));
                string log = amb.LogTerminale("thrane");
                // The terminal log proves the target LES and SAC, the reference, and that the
                // payload is ComprDeCompr.Compress of the ASCII declaration.
                Assert.Contains("TRASMESSO les=202 sac=2 rif=100 messaggio=" + ComprDeCompr.Compress(System.Text.Encoding.ASCII.GetBytes("<MSG><DT>RIENTRO</DT></MSG>")), log);
                Assert.Contains("STATO rif=100 deliver", log);
                amb.FermaServizio();
            }
        }

        [Fact]
        public void TrasmissioneFallitaNonSegnaInviatoEContaIlTentativo()
        {
            // With --fail the attempt is counted while CONFERMA_INVIO stays 0.
            using (var amb = Ambiente("--fail"))
            {
                int id = amb.AccodaFlusso("<MSG><DT>SBARCO</DT></MSG>", TipoTrasporto.SATELLITARE_THRANE);
                amb.AvviaServizio();
                Assert.True(AmbienteServizio.Attendi(() => AmbienteServizio.Intero(amb.Flusso(id), "NUMERO_TENTATIVI_INVIO") >= 1, 90), amb.LogTerminale("thrane"));
                Assert.Equal(0, AmbienteServizio.Intero(amb.Flusso(id), "CONFERMA_INVIO"));
                amb.FermaServizio();
            }
        }

        [Fact]
        public void ConSegnaleDeboleNonSiTrasmette()
        {
            using (var amb = Ambiente("--signal 1"))
            {
                int id = amb.AccodaFlusso("<MSG><DT>PESCA</DT></MSG>", TipoTrasporto.SATELLITARE_THRANE);
                amb.AvviaServizio();
                // Splitting on the signal query gives more than three parts once it has been sent
                // at least three times; by then no transmit command may have gone out.
                Assert.True(AmbienteServizio.Attendi(() => amb.LogTerminale("thrane").Split(new[] { "RX st -s" }, StringSplitOptions.None).Length > 3, 40));
                Assert.DoesNotContain("TRASMESSO", amb.LogTerminale("thrane"));
                Assert.DoesNotContain("RX tr ", amb.LogTerminale("thrane"));
                Assert.Equal(0, AmbienteServizio.Intero(amb.Flusso(id), "CONFERMA_INVIO"));
                amb.FermaServizio();
            }
        }

        /// <summary>
        /// Sets the static LES table and the date format the log parser uses; 15-03-24 10:30 reads
        /// as 15 March 2024, 10:30.
        /// </summary>
        private static ThraneManager Manager()
        {
            GlobalForDllLogic.ThraneSacLesTable = new Hashtable { { "102", "1" } };
            DllSettings.StatusReportDataFormat = "dd-MM-yy HH:mm";
            return new ThraneManager();
        }

        [Fact]
        public void RegistroDiTrasmissione()
        {
            ThraneManager tm = Manager();
            // A tx log reply: header, column names, separator, one row per message, a count line
            // and the prompt. In each row the date and time are fields five and six, bytes field
            // seven, status field ten and reference field eleven.
            string[] risposta = { "tx log", "les type pri dest date time bytes ch tries status ref", "--- ----",
                                  "102 x x x 15-03-24 10:30 1234 x x deliver 4567", "202 x x x 16-03-24 08:05 12 x x boh 4568", "2 entries", ":" };
            Assert.True(tm.BuildSt_T_Response(risposta));
            Assert.Equal(2, tm.Tdata.LogRows.Count);
            Assert.Equal(new DateTime(2024, 3, 15, 10, 30, 0), tm.Tdata.LogRows[0].dtTime);
            Assert.Equal(ThraneMessageStatus.deliver, tm.Tdata.LogRows[0].Status);
            Assert.Equal(1234, tm.Tdata.LogRows[0].Bytes);
            Assert.Equal("4567", tm.Tdata.LogRows[0].NumRef);
            // An unknown status word is left at the enum's first member.
            Assert.Equal(ThraneMessageStatus.waiting, tm.Tdata.LogRows[1].Status);

            // A short line or a date in another format fails the whole parse and keeps the rows.
            Assert.False(tm.BuildSt_T_Response(new[] { "tx log", "102 x x x 15-03-24 10:31 1 x x failed 9", "ok" }));
            Assert.Equal(2, tm.Tdata.LogRows.Count);
            Assert.False(tm.BuildSt_T_Response(new[] { "tx log", "102 x x x 2024-03-15 10:31 1 x x failed 9" }));
            // A reply that doesn't start with tx log is refused.
            Assert.False(tm.BuildSt_T_Response(new[] { "other reply" }));
        }

        [Fact]
        public void StatoSegnaleESatellite()
        {
            ThraneManager tm = Manager();
            // Login state and mobile number are read from the same line; a later reply saying no
            // clears LoggedIn.
            tm.BuildSt_C_Response(new[] { "software version 5.06", "logged in : yes mobile number : 422123456" });
            Assert.True(tm.Tdata.LoggedIn);
            Assert.Equal("422123456", tm.Tdata.MobileNumber);
            tm.BuildSt_C_Response(new[] { "logged in : no" });
            Assert.False(tm.Tdata.LoggedIn);

            // The strength is the number in parentheses; a reply without it sets -1.
            tm.BuildSt_S_Response(new[] { "signal strength : (5)" });
            Assert.Equal(5, tm.Tdata.SignalStrength);
            tm.BuildSt_S_Response(new[] { "nothing" });
            Assert.Equal(-1, tm.Tdata.SignalStrength);

            // The number opening the line after the les prompt becomes ActualSatNum; with no such
            // line it is -1.
            tm.BuildSt_N_Response(new[] { "choose the les:", "3 aor-west" });
            Assert.Equal(3, tm.ActualSatNum);
            tm.BuildSt_N_Response(new[] { "choose the les:" });
            Assert.Equal(-1, tm.ActualSatNum);

        }
    }
}
