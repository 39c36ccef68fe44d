/*
 * Drives table import and export for views that implement IImportExportDataTableView. Import shows
 * an ImportExportDialog, deserializes the chosen source into an ImportExportDataTable, passes it
 * to the view and reports the outcome. Export asks the view for a table, serializes it to the
 * chosen target and reports success or failure. Helpers build a table of strings from model
 * objects through column accessors, and turn table rows back into values, mapping cells of
 * enum-like columns through IEnumEntry display names. Conversion stops at the first failing row
 * and carries its 1-based number into the result that feeds the error message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;


namespace BrideVik.ImportExport
{
	public static class ImportExportUtilities
	{
		public static void Import(IImportExportDataTableView view, Window dialogOwner, IEnumerable<string> columnNames, ICustomImportExportOptionsPanel customOptionsPanel = null)
		{
			if (view == null) throw new ArgumentNullException("view");
			if (dialogOwner == null) throw new ArgumentNullException("dialogOwner");
			if (columnNames == null) throw new ArgumentNullException("columnNames");

			// Show ImportExportDialog to determine the selected configuration and custom options
			ImportExportDialog dialog = new ImportExportDialog(ImportExportMode.Import, columnNames, customOptionsPanel);
			dialog.Owner = dialogOwner;
			dialog.ShowDialog();
			// A cancelled or closed dialog, with a false or null result, ends the import without
			// any message.
			if (dialog.DialogResult != true) return;

			// Determine the data to import
			ImportResult importResult = null;

			try
			{
				// Deserialize the data
				var serializer = new SimpleImportExportDataTableSerializer();
				SerializerImportResult importResultResult = serializer.Deserialize(dialog.SelectedConfiguration);

				// Show feedback dialog in case of deserializer failure.
				if (ImportResult.HasError(importResultResult))
				{
					// Deserializer failures are reported here, and the view is never called.
					ShowImportFeedbackDialog(importResultResult);
					return;
				}

				UIUtilities.SetBusyState(true);

				// Import data
				importResult = view.Import(importResultResult.DataTable, dialog.SelectedCustomOptions);
			}
			catch (Exception e)
			{
				// After an exception importResult stays null and is still passed to
				// ShowImportFeedbackDialog below.
				AppTracer.WriteLine(e);
			}

			ShowImportFeedbackDialog(importResult);
		}

		//-----------------------------------------------------------------

		public static void Export(IImportExportDataTableView view, Window dialogOwner, IEnumerable<string> columnNames, ICustomImportExportOptionsPanel customOptionsPanel = null)
		{
			if (view == null) throw new ArgumentNullException("view");
			if (dialogOwner == null) throw new ArgumentNullException("dialogOwner");
			if (columnNames == null) throw new ArgumentNullException("columnNames");

		    try
		    {
		        // Show ImportExportDialog to determine the selected configuration and custom options
		        var dialog = new ImportExportDialog(ImportExportMode.Export, columnNames, customOptionsPanel);
		        dialog.Owner = dialogOwner;
		        dialog.ShowDialog();
		        // Cancelling the dialog ends the export silently.
		        if (dialog.DialogResult != true) return;

		        // Export
		        ImportExportDataTable exportResult = view.Export(dialog.SelectedCustomOptions);
		        // A null table, as CreateImportExportDataTable returns for no objects, ends the
		        // export with no message.
		        if (exportResult == null) return;

		        var serializer = new SimpleImportExportDataTableSerializer();
		        var serializerResult = serializer.Serialize(dialog.SelectedConfiguration, exportResult);

		        // Report failed serialization
		        if (serializerResult == false)
		        {
		            FeedbackDialog.ShowCriticalErrorMessage(TextService.GetUiInstanceString("SharedControls.ImportExport.Export"), TextService.GetUiInstanceString("SharedControls.ImportExport.ErrorWhileSaving"));
		            return;
		        }
		    }
		    catch (Exception e)
		    {
		        // Any exception from the dialog, the view or serialization is logged and shown as
		        // a generic export error, so the success message below is reached only after
		        // serialization succeeds.
		        AppTracer.WriteLine(e);
		        FeedbackDialog.ShowCriticalErrorMessage(TextService.GetUiInstanceString("SharedControls.ImportExport.Export"), TextService.GetUiInstanceString("SharedControls.ImportExport.UnknownExportError"));
		        return;
		    }

            FeedbackDialog.ShowMessage(TextService.GetUiInstanceString("SharedControls.ImportExport.Export"), TextService.GetUiInstanceString("SharedControls.ImportExport.ExportSucceeded"), FeedbackType.Info);
		}


		/// <summary>
		/// Replaces each character found in the ObjectNameUtilities invalid-token list with '_' and
		/// keeps the length; for instance, if ':' is in that list, "A:B" becomes "A_B". A null name
		/// throws at ToCharArray.
		/// </summary>
		public static string GetNormalizedName(string name)
		{
			List<char> invalidTokens = ObjectNameUtilities.GetInvalidObjectNameTokens().ToList();
		    char[] characters = name.ToCharArray();
			for (int i = 0; i < characters.Length; ++i)
			{
				var token = characters[i];

				if (invalidTokens.Contains(token))
				{
					characters[i] = '_';
				}
			}

			return new string(characters);
		}

		//--------------------------------------------------------------------------

		public static ImportExportDataTable CreateImportExportDataTable(IEnumerable<object> modelObjects, IEnumerable<DataTableColumnDescription> columnDescriptions, bool useDefaultView = true)
		{
			if (modelObjects == null) throw new ArgumentNullException("modelObjects");
			if (columnDescriptions == null) throw new ArgumentNullException("columnDescriptions");

            // No objects means no table: callers get null, not an empty table.
            if (modelObjects.Any() == false)
				return null;

			// The default collection view applies that collection's sort and filter to the rows.
			// Only objects of exactly the first object's type are kept, so subclasses and other
			// types are dropped.
			if (useDefaultView)
			{
			    Type modelObjectType = modelObjects.First().GetType();
                modelObjects = CollectionViewSource.GetDefaultView(modelObjects).Cast<object>().Where(a => a.GetType() == modelObjectType).ToList();
			}
			// Titles follow column order, which matches the cell order in every row.
			string[] columnTitles = columnDescriptions.Select((a) => a.HeaderText.Text).ToArray();

			var rows= new List<ImportExportDataTableRow>();

			foreach (var modelObject in modelObjects)
			{
				var values = new List<string>();

				foreach (DataTableColumnDescription description in columnDescriptions)
				{
					string value;
                    // Multi-language values give their Text and anything else is cast to string,
                    // so a null stays null and a non-string value throws InvalidCastException.
                    object propertyValue = description.Accessor.GetValue(modelObject);

				    var multiLanguageText = propertyValue as IMultiLanguageText;
                    if (multiLanguageText != null)
                    {
                        value = multiLanguageText.Text;
                    }
                    else
                    {
                        value = (string)propertyValue;
                    }
					
					values.Add(value);
				}

				rows.Add(new ImportExportDataTableRow(values));
			}

			// Example: 2 objects and 3 columns give 3 titles and 2 rows of 3 strings each.
			var dataTable = new ImportExportDataTable(columnTitles, rows.ToArray());
			return dataTable;
		}

		//--------------------------------------------------------------------------

        public class GetRowConvertedValuesResult : ImportResult
		{
			/// <summary>
			/// Converted cells of one row, in column order; left null when the result reports an
			/// error.
			/// </summary>
			public List<object> ConvertedValues { get; private set; }

		    public GetRowConvertedValuesResult(List<object> convertedValues)
					: base(ImportResultType.Succeeded)
		    {
		        ConvertedValues = convertedValues;
		    }

            /// <summary>
            /// Failure form: carries the result type and, for cell errors, the offending trimmed
            /// text.
            /// </summary>
            public GetRowConvertedValuesResult(ImportResultType resultType, string errorCell = null)
				: base(resultType, errorCell)
		    {
		    }
		}

		//----------------------------------------------------------------------

		public class GetAllConvertedValuesResult : ImportResult
		{
            /// <summary>
            /// One inner list per imported row, in input order; null on failure.
            /// </summary>
            public List<List<object>> ConvertedValues { get; private set; }

            public GetAllConvertedValuesResult(List<List<object>> convertedValues)
                : base(ImportResultType.Succeeded)
            {
                ConvertedValues = convertedValues;
            }

            /// <summary>
            /// Failure form also carries the 1-based number of the row that failed.
            /// </summary>
            public GetAllConvertedValuesResult(ImportResultType resultType, string errorCell, int rowNumber)
                : base(resultType, errorCell, rowNumber)
            {
            }
		}

		//----------------------------------------------------------------------

		public static GetAllConvertedValuesResult GetAllConvertedValues(IEnumerable<ImportExportDataTableRow> rows, List<DataTableColumnDescription> columnDescriptions, bool checkNumberOfColumns = false)
		{
			if (rows == null) throw new ArgumentNullException("rows");
            if (columnDescriptions == null) throw new ArgumentNullException("columnDescriptions");

            var allRowValues = new List<List<object>>(); // List<Row> where Row is List<Column>

			// Row numbers are 1-based, and the first failing row stops the loop. For example, a
			// bad third row yields an error with row number 3 and no values at all.
			var rowNumber = 1;
			foreach (var row in rows)
			{
                GetRowConvertedValuesResult result = GetRowConvertedValues(row, columnDescriptions, checkNumberOfColumns);

				if (ImportResult.HasError(result))
                    return new GetAllConvertedValuesResult(result.ResultType, result.ErrorCell, rowNumber);

				allRowValues.Add(result.ConvertedValues);
				rowNumber++;
			}

			return new GetAllConvertedValuesResult(allRowValues);
		}

		//----------------------------------------------------------------------

        private static GetRowConvertedValuesResult GetRowConvertedValues(ImportExportDataTableRow row, List<DataTableColumnDescription> columnDescriptions, bool checkNumberOfColumns = false)
        {
            if (row == null) throw new ArgumentNullException("row");
            if (columnDescriptions == null) throw new ArgumentNullException("columnDescriptions");

            // A row with null cells or more cells than columns is always rejected; fewer cells are
            // allowed unless checkNumberOfColumns demands an exact match.
            if ((row.Cells == null) || (row.Cells.Length > columnDescriptions.Count))
            {
                return new GetRowConvertedValuesResult(ImportResultType.InvalidNumberOfColumns);
            }

			if ((checkNumberOfColumns == true) && (columnDescriptions.Count != row.Cells.Length))
			{
                return new GetRowConvertedValuesResult(ImportResultType.InvalidNumberOfColumns);
			}

			var rowValues = new List<object>();

			for (int columnIndex = 0; columnIndex < columnDescriptions.Count; ++columnIndex)
			{
				string stringValue = null;

				// Missing trailing cells become null; present ones are trimmed.
				if (columnIndex < row.Cells.Length)
					stringValue = row.Cells[columnIndex];

				if (stringValue != null)
					stringValue = stringValue.Trim();

				DataTableColumnDescription columnDescription = columnDescriptions[columnIndex];

				// Columns with possible entries map to entry values; others keep the trimmed
				// string. Example: with 3 columns, cells [" a ", "yes"] and a second column whose
				// entry display name is "Yes", the row becomes ["a", that entry's ObjectValue,
				// null].
				if (columnDescription.PossibleEntries != null)
				{
					var convertedValue = GetConvertedValue(stringValue, columnDescription.PossibleEntries, columnDescription.Accessor.DefaultValue);

					// Null means no match, or an empty cell with a null default; either becomes a
					// CellTypeError naming the cell text.
					if (convertedValue == null)
					{
					    return new GetRowConvertedValuesResult(ImportResultType.CellTypeError, stringValue);
					}

					rowValues.Add(convertedValue);

					continue;
				}

				rowValues.Add(stringValue);
			}

            return new GetRowConvertedValuesResult(rowValues);
        }

		//----------------------------------------------------------------------

        private static object GetConvertedValue(string stringValue, IEnumerable<IEnumEntry> enumerable, object defaultValue)
		{
			// Null or empty text takes the accessor's default value.
			if (string.IsNullOrEmpty(stringValue))
				return defaultValue;

			foreach (var entry in enumerable)
			{
                // Matches display text case-insensitively under the current culture; the first
                // matching entry wins.
                if (string.Compare(entry.DisplayName.Text, stringValue, true, CultureInfo.CurrentCulture) == 0)
				{
					return entry.ObjectValue;
				}
			}

			// Unmatched text is logged and null is returned, which the caller treats as a cell
			// type error.
			AppTracer.WriteLine("Can't convert " + stringValue);

			return null;
		}

		//--------------------------------------------------------------------------

		private static void ShowImportFeedbackDialog(ImportResult importResult)
		{
            // The success message has the success line plus new and updated counts, each only when
            // set, joined by line breaks.
            if (ImportResult.HasError(importResult) == false)
            {
                var messageLines = new List<string>();

                messageLines.Add(TextService.GetUiInstanceString("SharedControls.ImportExport.ImportSucceeded"));
			
                if (importResult.NewCount != null)
                    messageLines.Add(TextService.GetUiInstanceString("SharedControls.ImportExport.NewItems", importResult.NewCount.Value));

                if (importResult.UpdatedCount != null)
                    messageLines.Add(TextService.GetUiInstanceString("SharedControls.ImportExport.UpdatedItems", importResult.UpdatedCount.Value));

                string message = string.Join(Environment.NewLine, messageLines);
                FeedbackDialog.ShowMessage(TextService.GetUiInstanceString("SharedControls.ImportExport.Import"), message);
            }
            else
            {
                // A null result in this branch falls back to UnknownError.
                ImportResultType resultType = importResult != null ? importResult.ResultType : ImportResultType.UnknownError;

                // The text ID ends in the result type's name, for example
                // "SharedControls.ImportExport.ImportFailed.CellTypeError".
                string message = TextService.GetUiInstanceString("SharedControls.ImportExport.ImportFailed." + resultType);
                // Column-count and invalid-data messages get the row number, and cell type errors
                // get the row number and cell text. A detailed description replaces the message
                // with ErrorCell, and other types show the text unformatted.
                switch (resultType)
                {
                    case ImportResultType.InvalidNumberOfColumns :
                        message = string.Format(message, importResult.ErrorRowNumber);
                        break;

                    case ImportResultType.InvalidDataError :
                        message = string.Format(message, importResult.ErrorRowNumber);
                        break;
                        
                    case ImportResultType.CellTypeError :
                        message = string.Format(message, importResult?.ErrorRowNumber, importResult?.ErrorCell);
                        break;

                    case ImportResultType.DetailedErrorDescription :
                        message = importResult?.ErrorCell;
                        break;
                }

                FeedbackDialog.ShowCriticalErrorMessage(TextService.GetUiInstanceString("SharedControls.ImportExport.Import"), message);
            }
        }
	}
}
