/*
 * Checks two elneTo helpers. ShortMessageService.CalcolaGiorni turns a chosen date and a GPS date
 * into a day count as text. CreateExcelFile.CreateExcelDocument writes each DataTable of a DataSet
 * as a worksheet. The export test writes to a unique temp file, reopens it read-only with the Open
 * XML SDK to check sheet names, cell text and cell types, then deletes it.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using elneTo.businessLayer;
using elneTo.excel;
using Xunit;

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// The days asked for on the messages screen, and the export of the catch positions to Excel.
    /// </summary>
    public class ElneToMessaggiEsportazioneTests
    {
        [Fact]
        public void CalcolaGiorni_DallaDataSceltaAllaDataGps()
        {
            // The two times are only 20 minutes apart but fall on either side of midnight, so
            // calendar days are counted and the result is 1.
            Assert.Equal("1", ShortMessageService.CalcolaGiorni(new DateTime(2026, 2, 28, 23, 50, 0), new DateTime(2026, 3, 1, 0, 10, 0)));
            Assert.Equal("0", ShortMessageService.CalcolaGiorni(new DateTime(2026, 3, 1, 8, 0, 0), new DateTime(2026, 3, 1, 20, 0, 0)));
            // A GPS date earlier than the chosen date gives "0", not a negative count.
            Assert.Equal("0", ShortMessageService.CalcolaGiorni(new DateTime(2026, 3, 5), new DateTime(2026, 3, 1)));
            // 2024 is a leap year, so one year from 1 January counts 366 days.
            Assert.Equal("366", ShortMessageService.CalcolaGiorni(new DateTime(2024, 1, 1), new DateTime(2025, 1, 1)));
        }

        [Fact]
        public void CreateExcelDocument_UnFoglioPerTabellaRiapertoConOpenXml()
        {
            var ds = new DataSet();
            DataTable posizioni = ds.Tables.Add("Specie e posizioni di cattura del viaggio 2026-03");
            posizioni.Columns.Add("SPECIE", typeof(string));
            posizioni.Columns.Add("KG", typeof(decimal));
            posizioni.Columns.Add("ESEMPLARI", typeof(int));
            posizioni.Columns.Add("DATA", typeof(DateTime));
            posizioni.Columns.Add("LT", typeof(string));
            posizioni.Rows.Add("HKE - Merluzzo", 12.5m, 40, new DateTime(2026, 3, 2, 5, 30, 0), "4307N");
            posizioni.Rows.Add("Triglie & <scampi>", 0.75m, DBNull.Value, DBNull.Value, null);
            // This table has a column but no rows, to check that an empty table still gets its own
            // sheet.
            ds.Tables.Add("Vuota").Columns.Add("X");

            // The GUID in the name keeps separate runs from writing to the same file.
            string file = Path.Combine(Path.GetTempPath(), "elneto-export-" + Guid.NewGuid().ToString("N") + ".xlsx");
            try
            {
                Assert.True(CreateExcelFile.CreateExcelDocument(ds, file));

                using (SpreadsheetDocument doc = SpreadsheetDocument.Open(file, false))
                {
                    WorkbookPart wb = doc.WorkbookPart;
                    Sheet[] fogli = wb.Workbook.Sheets.Elements<Sheet>().ToArray();
                    // The first table's name is cut to its first 31 characters, the limit for
                    // Excel sheet names. The sheets keep the order of the DataSet's tables.
                    Assert.Equal(new[] { "Specie e posizioni di cattura d", "Vuota" }, fogli.Select(f => f.Name.Value).ToArray());

                    Row[] righe = ((WorksheetPart)wb.GetPartById(fogli[0].Id)).Worksheet.GetFirstChild<SheetData>().Elements<Row>().ToArray();
                    // The header row plus the two data rows.
                    Assert.Equal(3, righe.Length);
                    Assert.Equal(new[] { "SPECIE", "KG", "ESEMPLARI", "DATA", "LT" }, righe[0].Elements<Cell>().Select(Testo).ToArray());
                    // The decimal is written with a dot, and the DateTime as day-first text.
                    Assert.Equal(new[] { "HKE - Merluzzo", "12.5", "40", "02/03/2026 05:30:00", "4307N" }, righe[1].Elements<Cell>().Select(Testo).ToArray());
                    // The markup characters come back unchanged. DBNull and null both become empty
                    // cells, so the row still has five cells.
                    Assert.Equal(new[] { "Triglie & <scampi>", "0.75", "", "", "" }, righe[2].Elements<Cell>().Select(Testo).ToArray());
                    Cell[] numeri = righe[1].Elements<Cell>().ToArray();
                    Assert.Equal(CellValues.Number, numeri[1].DataType.Value);
                    Assert.Equal(CellValues.Number, numeri[2].DataType.Value);
                    // The decimal and the int become numeric cells, while the date is stored as an
                    // inline string.
                    Assert.Equal(CellValues.InlineString, numeri[3].DataType.Value);

                    Row[] vuota = ((WorksheetPart)wb.GetPartById(fogli[1].Id)).Worksheet.GetFirstChild<SheetData>().Elements<Row>().ToArray();
                    // The header row alone.
                    Assert.Single(vuota);
                }

                // A file that cannot be written.
                Assert.False(CreateExcelFile.CreateExcelDocument(ds, Path.Combine(file + ".nessuna-cartella", "export.xlsx")));
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static string Testo(Cell c)
        {
            // Inline-string cells keep their text in InlineString, and all other cells keep it in
            // CellValue.
            return c.DataType != null && c.DataType.Value == CellValues.InlineString ? c.InlineString.Text.Text : c.CellValue.Text;
        }
    }
}
