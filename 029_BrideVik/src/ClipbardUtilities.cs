/*
 * Converts rows of cell strings to and from clipboard text, plus helpers for sizing such row sets.
 * The row overload builds two texts: one joins the cells of a row with tab characters, the other
 * with the current culture's list separator, and every row ends with a newline. Both go to the
 * string overload, which puts the tab-joined text on the clipboard as plain text and the
 * separator-joined text as CSV. Reading splits the plain clipboard text by lines and tabs, so it
 * reads back the tab-joined form. Clipboard exceptions are logged and swallowed, so callers see an
 * empty result rather than an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace BrideVik
{
	public static class ClipbardUtilities
	{
		public static void SetToClipboard(IEnumerable<List<string>> rows)
		{
			var tabbedText = new StringBuilder();
			var csvText = new StringBuilder();

			foreach (var row in rows)
			{
				var currentColumn = 0;
				// The row is counted first so that no separator is added after its last value.
				var columns = Count(row);
				foreach (var value in row)
				{
					tabbedText.Append(value);
					csvText.Append(value);

					// A separator goes only between values: a row of 3 values gets 2 separators.
					if (currentColumn < columns - 1)
					{
						tabbedText.Append(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
						csvText.Append('\t');
					}

					currentColumn++;
				}
				tabbedText.Append(Environment.NewLine);
				csvText.Append(Environment.NewLine);
			}
			
			// The tab-joined text is passed first and lands in the plain-text slot; the
			// separator-joined text lands in the CSV slot.
			SetToClipboard(csvText.ToString(), tabbedText.ToString());
		}

		public static void SetToClipboard(string tabbedText, string csvText)
		{
			var data = new DataObject();
			try
			{
				// The clipboard is cleared before the new data object is set.
				Clipboard.Clear();
				data.SetText(tabbedText);
			
				var resultBytes = System.Text.Encoding.UTF8.GetBytes(csvText);
				var stream = new MemoryStream(resultBytes);
				data.SetData(DataFormats.CommaSeparatedValue, csvText);
			
				Clipboard.SetDataObject(data);
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex);
			}
		}
		
		public static List<List<string>> GetRowsFromClipboard()
		{
			var rows = new List<List<string>>();

			string text = null;
			try
			{
				text = Clipboard.GetText();
			}
			catch (Exception ex)
			{
				AppTracer.WriteLine(ex);
			}

			// A failed or empty read yields an empty list.
			if (!string.IsNullOrEmpty(text))
			{
				var reader = new StringReader(text);
				while (true)
				{
					var value = reader.ReadLine();
					if (value == null)
					{
						break;
					}
				
					// Each line becomes one row; "a\t\tb" gives the cells "a", "" and "b".
					var columns = new List<string>(value.Split('\t'));
				
					rows.Add(columns);
				}
			}

			return rows;
		}

		/// <summary>
		/// Finds the widest row, counting only up to its last non-empty cell; for the rows
		/// ["a","","b",""] and ["c"] the result is 3. A null sequence gives 0.
		/// </summary>
		public static int GetColumnCount(IEnumerable<List<string>> rows)
		{
			var maxColumnCount = 0;

			if (rows == null)
			{
				return 0;
			}
			
			foreach (var row in rows)
			{
				if (row.Count > 0)
				{
					var columnCount = 0;

					for (var i = row.Count - 1; i >= 0; i--)
					{
						if (!string.IsNullOrEmpty(row[i]))
						{
							columnCount = i + 1;
							break;
						}
					}

					if (columnCount > maxColumnCount)
					{
						maxColumnCount = columnCount;
					}
				}
			}

			return maxColumnCount;
		}
		
		/// <summary>
		/// Counts by enumeration, because the caller passes the row as a plain IEnumerable.
		/// </summary>
		static int Count(IEnumerable source)
		{
			int res = 0;
			foreach (var item in source)
			{
				res++;
			}

			return res;
		}
	}
}
