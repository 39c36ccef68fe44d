/*
 * Moves an ImportExportDataTable to or from a text file or the clipboard as delimited text.
 * Serialize turns the table into one string with BuildString, quoting cells that hold a line
 * break, the separator or a quotation mark, and then writes that string to a file path or the
 * clipboard. Deserialize reads a string from the same two places and splits it into rows and cells
 * with the quote-aware GetRows. It can take the first row as header names, and it wraps the
 * remaining rows in a SerializerImportResult. Both directions pick the separator from FormatType
 * and FormatParameter, but export and import resolve a CSV separator differently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace BrideVik.ImportExport
{
    /// <summary>
    /// Implementation of a <see cref="IImportExportSerializer"/>  for exchanging a <see cref="ImportExportDataTable"/> with clipboard or files.
    /// </summary>
    public class SimpleImportExportDataTableSerializer : IImportExportSerializer
    {
        /// <inheritdoc />
        public bool Serialize(ImportExportConfiguration configuration, ImportExportDataTable dataTable)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            if (dataTable == null)
            {
                throw new ArgumentNullException("dataTable");
            }
            // Prepare boundary
            string outputString = this.BuildString(dataTable, configuration.ContainsHeader, configuration.FormatType, configuration.FormatParameter as string);
            
            // Write to destination
            if (configuration.StorageType == ImportExportStorageType.TextFile)
            {
                // Write file
                try
                {
                    // StorageParameter must be the file path as a string; any other value casts to
                    // null, WriteAllText then throws, and the catch below turns that into a false
                    // result.
                    File.WriteAllText(configuration.StorageParameter as string, outputString);
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    return false;
                }
            }
            else
            {
                // Write to clipboard
                try
                {
                    // Clipboard failures are only traced; unlike the file branch, the method still
                    // reaches the final return true afterwards.
                    Clipboard.Clear();
                    if (configuration.FormatType == ImportExportFormatType.Csv)
                    {
                        // Clipboard must have data for UnicodeText for suitable pasting to Excel cells. CSV clipboard data will not work.
                        DataObject data = new DataObject();
                        // The same text is stored under both the CSV and the Unicode text formats,
                        // so a reader can take whichever it supports.
                        data.SetData(DataFormats.CommaSeparatedValue, outputString);
                        data.SetData(DataFormats.UnicodeText, outputString);
                        // Passing true keeps the data on the clipboard after the application
                        // exits.
                        Clipboard.SetDataObject(data, true);
                    }
                    else
                    {
                        DataObject data = new DataObject();
                        data.SetData(DataFormats.UnicodeText, outputString);
                        Clipboard.SetDataObject(data, true);
                    }
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                }
            }

            return true;
        }

        /// <inheritdoc />
        public SerializerImportResult Deserialize(ImportExportConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            // Get external string to parse
            string inputString = null;
            if (configuration.StorageType == ImportExportStorageType.TextFile)
            {
                // Read file
                try
                {
                    // A non-string StorageParameter or any read failure gives SourceReadError
                    // rather than an exception.
                    inputString = File.ReadAllText(configuration.StorageParameter as string);
                }
                catch (Exception ex)
                {
                    AppTracer.WriteLine(ex);
                    return new SerializerImportResult(ImportResultType.SourceReadError);
                }
            }
            else
            {
                // Read from clipboard
                IDataObject dataObj = null;
                try
                {
                    // Any exception here is traced and then handled like an empty clipboard by the
                    // check below.
                    dataObj = Clipboard.GetDataObject();
                }
                catch(Exception ex)
                {
                    dataObj = null;
                    AppTracer.WriteLine(ex);
                }
                if (dataObj == null)
                {
                    return new SerializerImportResult(ImportResultType.SourceIsEmptyError);
                }
                // CSV data is preferred only for the Csv format. If it is absent or empty, Unicode
                // text and then plain text are tried, so tab-separated text copied from a
                // spreadsheet still reaches the parser.
                if (configuration.FormatType == ImportExportFormatType.Csv
                    && dataObj.GetDataPresent(DataFormats.CommaSeparatedValue))
                {
                    // Read as CommaSeparatedValue
                    inputString = dataObj.GetData(DataFormats.CommaSeparatedValue) as string;
                }
                if (string.IsNullOrEmpty(inputString))
                {
                    // Read as UniCode
                    if (dataObj.GetDataPresent(DataFormats.UnicodeText))
                    {
                        inputString = dataObj.GetData(DataFormats.UnicodeText) as string;
                    }
                    else if (dataObj.GetDataPresent(DataFormats.Text))
                    {
                        // Read as Text
                        inputString = dataObj.GetData(DataFormats.Text) as string;
                    }
                }
            }

            // Reached with an empty file, empty clipboard text, or a clipboard holding none of the
            // three text formats; all of these give SourceReadError, not SourceIsEmptyError.
            if (string.IsNullOrEmpty(inputString))
            {
                return new SerializerImportResult(ImportResultType.SourceReadError);
            }

            // Parse string
            List<List<string>> rows = configuration.FormatType == ImportExportFormatType.TabbedText ? GetRows(inputString, '\t') : GetRows(inputString, GetSeparator(configuration.FormatParameter as string));
            string[] columnNames = null;
            // With a header expected, the first parsed row becomes the column names; without one,
            // columnNames stays null in the returned table.
            if (rows.Count > 0 && configuration.ContainsHeader)
            {
                columnNames = rows[0].ToArray();
                rows.RemoveAt(0);
            }

            // A source holding only a header row also ends here as empty.
            if (rows.Count == 0)
            {
                return new SerializerImportResult(ImportResultType.SourceIsEmptyError);
            }

            // Return data
            ImportExportDataTableRow[] fileContentRows = rows.Select(a => new ImportExportDataTableRow(a)).ToArray();
            return new SerializerImportResult(new ImportExportDataTable(columnNames, fileContentRows));
        }

        /// <summary>
        /// Returns null for a table without rows. Every written row, the header first when
        /// requested, ends with Environment.NewLine, including the last row.
        /// </summary>
        private string BuildString(ImportExportDataTable dataTable, bool includeHeader, ImportExportFormatType formatType, string csvSeparator)
        {
            if (dataTable.Rows.Count() == 0)
            {
                return null;
            }
            StringBuilder sbOutput = new StringBuilder();
            // Unlike GetSeparator on import, the whole csvSeparator string is used here without
            // trimming, so a multi-character separator is written as given.
            string separator = formatType == ImportExportFormatType.TabbedText ? "\t" : (string.IsNullOrEmpty(csvSeparator) ? "," : csvSeparator);
            List<IEnumerable<string>> rowCollection = new List<IEnumerable<string>>(dataTable.Rows.Count() + 1); // Table cells plus header row.
            if (includeHeader)
            {
                // Places header row at top
                if (dataTable.HeaderNames == null)
                {
                    // Thrown outside the try blocks, so it leaves Serialize as an exception
                    // instead of a false result.
                    throw new NotSupportedException();
                }
                rowCollection.Add(dataTable.HeaderNames);
            }
            rowCollection.AddRange(dataTable.Rows.Select(a => a.Cells));
            // First cannot fail here, because the earlier check guarantees at least one data row.
            var firstRow = rowCollection.First();
            // A row shorter than the first row is padded with separators up to its cell count; a
            // longer row separates all of its cells.
            int columnCount = firstRow.Count();
            foreach(IEnumerable<string> rowCells in rowCollection)
            {
                int index = 0;
                foreach(string appliedCell in rowCells)
                {
                    string quotedCell = appliedCell;
                    // Quotes are doubled before the quoting test, so every cell holding a quote is
                    // also wrapped: a"b is written as "a""b". A null cell passes every test as
                    // false and appends nothing.
                    if (quotedCell != null && quotedCell.Contains('"'))
	                { // Escape quotation marks
		                 quotedCell = quotedCell.Replace("\"", "\"\"");
	                }
                    if (this.ContainsNewLine(quotedCell) || this.ContainsSeparator(quotedCell, separator) || this.ContainsQuotationMark(quotedCell))
                    {
                        // Quote
                        quotedCell = "\"" + quotedCell + "\"";
                    }
                    sbOutput.Append(quotedCell);
                    // With a 3-cell first row and ",", a 2-cell row a,b is written "a,b," and a
                    // 1-cell row "a,": one trailing separator, not full padding. A 4-cell row is
                    // written "a,b,c,d" with nothing after its last cell.
                    if (index < (columnCount - 1) || index < (rowCells.Count() - 1))
                    {
                        sbOutput.Append(separator);
                    }
                    index++;
                }
                sbOutput.Append(Environment.NewLine);
            }
            return sbOutput.ToString();
        }

        /// <summary>
        /// Null or empty cells never need quoting; the three helpers below share this rule.
        /// </summary>
        private bool ContainsNewLine(string appliedCell)
        {
            if (string.IsNullOrEmpty(appliedCell))
            {
                return false;
            }

            return appliedCell.Contains('\r') || appliedCell.Contains('\n');
        }

        private bool ContainsQuotationMark(string appliedCell)
        {
            if (string.IsNullOrEmpty(appliedCell))
            {
                return false;
            }

            return appliedCell.Contains('"');
        }

        private bool ContainsSeparator(string appliedCell, string separator)
        {
            if (string.IsNullOrEmpty(appliedCell))
            {
                return false;
            }

            // The separator is matched as a whole string, so with a multi-character separator only
            // cells containing that full sequence are quoted.
            return appliedCell.Contains(separator);
        }

        /// <summary>
        /// A small state machine in which smartRead is true inside a quoted section. There,
        /// separators and line breaks are kept as text and a doubled quote gives one quote.
        /// Outside, a quote may open a section anywhere in a cell, so ab"c,d"e becomes the single
        /// cell abc,de.
        /// </summary>
        private static List<List<string>> GetRows(string excelData, char separator)
        {
            List<List<string>> data = new List<List<string>>();
            List<string> currentRow = new List<string>();
            bool smartRead = false;
            StringBuilder sb = new StringBuilder();

            if (string.IsNullOrEmpty(excelData))
            {
                return new List<List<string>>();
            }

            for (int i = 0; i < excelData.Length; i++)
            {
                char ch = excelData[i];

                if (smartRead)
                {
                    if (ch == '\"')
                    {
                        // A doubled quote inside a quoted section is a literal quote, and the
                        // index skips its second character.
                        if ((i + 1 < excelData.Length) && (excelData[i + 1] == '\"'))
                        {
                            sb.Append('\"');
                            i++;
                        }
                        else
                        {
                            // If a quote is never closed, smartRead stays on to the end, and the
                            // rest of the input joins one cell.
                            smartRead = false;
                        }
                    }
                    else
                    {
                        sb.Append(ch);
                    }
                    continue;
                }

                if (ch == '\"')
                {
                    smartRead = true;
                }
                else if (ch == separator)
                {
                    currentRow.Add(sb.ToString());
                    sb.Clear();
                }
                else if (ch == '\r' || ch == '\n')
                {
                    // CR, LF and CRLF each end one row, and the LF of a CRLF is skipped so it adds
                    // no extra row. A blank line yields a row with one empty cell.
                    if ((ch == '\r') && (i + 1 < excelData.Length))
                    {
                        if (excelData[i + 1] == '\n')
                        {
                            i++;
                        }
                    }
                    currentRow.Add(sb.ToString());
                    sb.Clear();
                    data.Add(currentRow);
                    currentRow = new List<string>();
                }
                else
                {
                    sb.Append(ch);
                }
            }

            // The last row is still kept when the text has no final line break. A final line break
            // adds no empty row, and a separator at the very end adds no empty cell: "a," gives
            // [a], while "a,\n" gives [a, ""].
            if (sb.Length > 0)
            {
                currentRow.Add(sb.ToString());
            }

            if (currentRow.Count > 0)
            {
                data.Add(currentRow);
            }

            return data;
        }

        private static char GetSeparator(string separator)
        {
            // Only the first character of the trimmed value is used, so "; " and ";;" both give
            // ';'. Null, empty or whitespace-only input, including a lone tab, falls back to ',';
            // the caller handles tabbed text itself.
            separator = separator?.Trim();

            if (string.IsNullOrEmpty(separator))
            {
                return ',';
            }

            return separator[0];
        }
    }
}
