using System;
using System.IO;
using iTextSharp.text.pdf;
using Xunit;

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// What elneTo's start and its screens find beside the program.
    /// </summary>
    public class ElneToAvvioTests
    {
        /// <summary>
        /// The About screen opens GB.pathManuale (manual\ under the program folder) + GB.manualeFile:
        /// the build ships it there, a PDF of one page.
        /// </summary>
        [Fact]
        public void ManualeNellaCartellaDelProgramma()
        {
            string manuale = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "manual", "Giornale di Bordo (Windows) - Manuale Operativo.pdf");
            Assert.True(File.Exists(manuale), manuale);
            PdfReader pdf = new PdfReader(manuale);
            Assert.Equal(1, pdf.NumberOfPages);
            pdf.Close();
        }
    }
}
