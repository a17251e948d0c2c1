/*
 * Builds an Excel workbook from a DataSet with the Open XML SDK. CreateExcelDocument adds one
 * worksheet part per table, writes a header row of column names and then one row per record, and
 * registers each sheet in the workbook's Sheets list. Cella picks each cell's type from the
 * column's DataType, and CellaTesto makes the text cells. Any exception is logged and turned into
 * a false result.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using elneTo.core;
using System;
using System.Data;
using System.Globalization;

namespace elneTo.excel
{
    /// <summary>
    /// Writes a DataSet as an Excel workbook (Open XML): one sheet per table, the column names on
    /// the first row, then one row per record.
    /// </summary>
    public static class CreateExcelFile
    {
        /// <summary>
        /// Returns false when the file cannot be written; the reason goes to the log.
        /// </summary>
        public static bool CreateExcelDocument(DataSet ds, string path)
        {
            try
            {
                // Disposing the document at the end of this block closes the package.
                using (SpreadsheetDocument document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook))
                {
                    WorkbookPart workbookPart = document.AddWorkbookPart();
                    workbookPart.Workbook = new Workbook();
                    Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());

                    // Sheet ids start at 1 and rise by one per table. The same number names a
                    // sheet whose table has no name, e.g. "Foglio2".
                    uint sheetId = 1;
                    foreach (DataTable table in ds.Tables)
                    {
                        WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                        SheetData sheetData = new SheetData();
                        worksheetPart.Worksheet = new Worksheet(sheetData);

                        Row header = new Row();
                        foreach (DataColumn column in table.Columns)
                            header.AppendChild(CellaTesto(column.ColumnName));
                        sheetData.AppendChild(header);

                        foreach (DataRow dataRow in table.Rows)
                        {
                            Row row = new Row();
                            foreach (DataColumn column in table.Columns)
                                row.AppendChild(Cella(dataRow[column], column.DataType));
                            sheetData.AppendChild(row);
                        }

                        // Sheet names are at most 31 characters in Excel.
                        string nome = string.IsNullOrEmpty(table.TableName) ? "Foglio" + sheetId : table.TableName;
                        // Example: a 40-character table name keeps only its first 31 characters.
                        if (nome.Length > 31) nome = nome.Substring(0, 31);

                        // The Sheet ties the name to the worksheet part through the relationship
                        // id that GetIdOfPart returns.
                        sheets.AppendChild(new Sheet
                        {
                            Id = workbookPart.GetIdOfPart(worksheetPart),
                            SheetId = sheetId,
                            Name = nome
                        });
                        sheetId++;
                    }

                    workbookPart.Workbook.Save();
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.LogWrite("Esportazione Excel " + path + ": " + ex.Message, Log.logType.error, "", "");
                return false;
            }
        }

        private static Cell Cella(object valore, Type tipo)
        {
            // A null value still gets an empty cell, which keeps the later cells of the row in
            // their columns.
            if (valore == null || valore == DBNull.Value)
                return CellaTesto("");

            // Invariant culture writes "." as the decimal separator, so 2,5 becomes "2.5". Numeric
            // types not listed here, such as uint, fall through to text.
            if (tipo == typeof(int) || tipo == typeof(long) || tipo == typeof(short) || tipo == typeof(byte) ||
                tipo == typeof(decimal) || tipo == typeof(double) || tipo == typeof(float))
            {
                return new Cell
                {
                    DataType = CellValues.Number,
                    CellValue = new CellValue(Convert.ToString(valore, CultureInfo.InvariantCulture))
                };
            }

            // Dates go in as text, not as Excel date numbers.
            if (valore is DateTime data)
                return CellaTesto(data.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture));

            return CellaTesto(valore.ToString());
        }

        private static Cell CellaTesto(string testo)
        {
            // Inline strings keep the text in the cell itself, so no shared string table part is
            // needed.
            return new Cell
            {
                DataType = CellValues.InlineString,
                InlineString = new InlineString(new Text(testo))
            };
        }
    }
}
