/*
 * Unit tests of the SuperNet message classes: reply bodies parsed into fields by FromResponse,
 * frames built by MessageManager, and parseMessage telling frame types apart. Frames are STX, a
 * body, an asterisk, two uppercase hex checksum digits and ETX; the reply tests pass bare bodies
 * without that framing.
 */
using System.Text;
using GiornaleBordoWinServ;
using Xunit;

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// Frames and replies of the SuperNet protocol, built from the examples in the code's comments.
    /// </summary>
    public class ProtocolloSuperNetTests
    {
        /// <summary>
        /// Bodies are plain ASCII bytes, as FromResponse receives them.
        /// </summary>
        private static byte[] Corpo(string testo)
        {
            return Encoding.ASCII.GetBytes(testo);
        }

        [Fact]
        public void RispostaDiSincronizzazioneDaIlCodiceELaDataOra()
        {
            var bs = new ResponseToSyncMessage();
            // Fields are slash-separated; the time and date field here holds hhmmss, a separator,
            // then ddmmyy, giving 10:30:00 on 15/03/2024.
            bs.FromResponse(Corpo("BS/103000X150324/S00/M00/0150"));
            Assert.Equal("S00", bs.ReturnCode);
            Assert.Equal("M00", bs.ReturnCodeMINIC);
            Assert.Equal("0150", bs.CreditoResiduo);
            Assert.Equal(new System.DateTime(2024, 3, 15, 10, 30, 0), bs.DataOra);
        }

        [Fact]
        public void DatiDiPosizioneSonoLettiPerCampo()
        {
            var bp = new ResponseToPosDataMessage();
            bp.FromResponse(Corpo("BP/103000150324/A/4051.123/N/01415.456/E/5.2/270"));
            Assert.Equal(new System.DateTime(2024, 3, 15, 10, 30, 0), bp.DataOra);
            Assert.Equal("4051.123", bp.latitudine);
            Assert.Equal("E", bp.tipoLongitudine);
            Assert.Equal("270", bp.gradiRotta);

            var guasto = new ResponseToPosDataMessage();
            // An unreadable date leaves DataOra at MinValue, but the later fields are still read.
            guasto.FromResponse(Corpo("BP/10xx/A/4051.123/N/01415.456/E/5.2/270"));
            Assert.Equal(System.DateTime.MinValue, guasto.DataOra);
            Assert.Equal("4051.123", guasto.latitudine);
        }

        [Fact]
        public void MessaggioDalCentroEAcknowledge()
        {
            var bt = new MessageFromCenter();
            // The digits right after BT are the LES reference, and the fields after the slashes
            // follow.
            bt.FromResponse(Corpo("BT0042/+/103000150324/000007/OK"));
            Assert.Equal("0042", bt.NumRifLes);
            Assert.Equal("000007", bt.NumRif);
            Assert.Equal("OK", bt.ReturnCode);

            var la = new LocalAcknowledge();
            la.FromResponse(Corpo("LA000042"));
            Assert.Equal("000042", la.NumRif);

            var ra = new RemoteAcknowledge();
            ra.FromResponse(Corpo("RA123456/000042"));
            Assert.Equal("123456", ra.NumImmarsat);
            Assert.Equal("000042", ra.NumRif);
        }

        [Fact]
        public void FrameConChecksumXorDelTesto()
        {
            var mm = new MessageManager("IT0001234");
            // Only the body and checksum differ between request kinds; the message to base is
            // compared by prefix alone.
            Assert.Equal("\u0002EP*15\u0003", Encoding.ASCII.GetString(mm.PosDataReq()));
            Assert.Equal("\u0002ES/IT0001234*10\u0003", Encoding.ASCII.GetString(mm.SyncRequest("IT0001234")));
            Assert.Equal("\u0002EA000042*02\u0003", Encoding.ASCII.GetString(mm.ElogBookAck("000042")));
            Assert.Equal("\u0002" + "ET000042/abc", Encoding.ASCII.GetString(mm.MessageToBase("000042", "abc")).Substring(0, 13));
        }

        [Fact]
        public void ParserRiconosceITipiERifiutaChecksumErratoOTipoSconosciuto()
        {
            var mm = new MessageManager("IT0001234");
            GenericMessage gm = null;
            // parseMessage returns 0 on success and hands back the parsed message through the ref
            // argument.
            Assert.Equal(0, mm.parseMessage(Encoding.ASCII.GetBytes("\u0002LA000042*0B\u0003"), ref gm));
            Assert.Equal(messageType.LAlocalAcknowledge, gm.msgType);
            Assert.Equal("LA000042", Encoding.ASCII.GetString(mm.GetBodyBytesFromMessage(Encoding.ASCII.GetBytes("\u0002LA000042*0B\u0003"))));
            Assert.Equal(0, mm.parseMessage(Encoding.ASCII.GetBytes("\u0002RA123456/000042*3D\u0003"), ref gm));
            Assert.Equal(messageType.RAremoteAcknowledge, gm.msgType);

            // A wrong checksum, the same checksum in lowercase hex, and an EC frame all return
            // nonzero.
            Assert.NotEqual(0, mm.parseMessage(Encoding.ASCII.GetBytes("\u0002LA000042*0C\u0003"), ref gm));
            Assert.NotEqual(0, mm.parseMessage(Encoding.ASCII.GetBytes("\u0002LA000042*0b\u0003"), ref gm));
            Assert.NotEqual(0, mm.parseMessage(Encoding.ASCII.GetBytes("\u0002EC*06\u0003"), ref gm));
        }
    }
}
