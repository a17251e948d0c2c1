// Stands in for the Zen.Barcode library (not served): BarcodeDrawFactory.Code128WithChecksum and
// BarcodeDrawFactory.CodeQr with Draw(text, maxHeight, scale) -> System.Drawing.Image, as elneTo's
// label PDF (UtilityPdf.aggiungiQRBarCode) calls them. The symbols are encoded and rendered by ZXing.Net.
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace Zen.Barcode
{
    public static class BarcodeDrawFactory
    {
        public static Code128BarcodeDraw Code128WithChecksum { get; } = new Code128BarcodeDraw();

        public static CodeQrBarcodeDraw CodeQr { get; } = new CodeQrBarcodeDraw();
    }

    public abstract class BarcodeDraw
    {
        private readonly BarcodeFormat format;

        protected BarcodeDraw(BarcodeFormat format)
        {
            this.format = format;
        }

        /// <summary>Draws text as a black-on-white symbol; scale is the width in pixels of one module.</summary>
        public abstract Image Draw(string text, int maxHeight, int scale);

        protected Image Render(string text, int heightPixels, int scale, bool square)
        {
            BarcodeWriter writer = new BarcodeWriter { Format = format, Options = new EncodingOptions { PureBarcode = true } };
            BitMatrix matrix = writer.Encode(text);
            writer.Options.Width = matrix.Width * scale;
            writer.Options.Height = square ? matrix.Height * scale : heightPixels;
            return writer.Write(text);
        }
    }

    /// <summary>Code 128 (its modulo-103 check character always included); maxHeight is the bar height in pixels.</summary>
    public class Code128BarcodeDraw : BarcodeDraw
    {
        public Code128BarcodeDraw() : base(BarcodeFormat.CODE_128) { }

        public override Image Draw(string text, int maxHeight, int scale)
        {
            return Render(text, maxHeight, scale, false);
        }
    }

    /// <summary>QR code; every module is scale x scale pixels, so the symbol's size follows from the text.</summary>
    public class CodeQrBarcodeDraw : BarcodeDraw
    {
        public CodeQrBarcodeDraw() : base(BarcodeFormat.QR_CODE) { }

        public override Image Draw(string text, int maxHeight, int scale)
        {
            return Render(text, maxHeight, scale, true);
        }
    }
}
