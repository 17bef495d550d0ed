/*
 * Splits text into records of fields. Any of the given separator characters ends a field, with a
 * comma when none are given, and a table quote character switches to quoted mode, where separators
 * are kept as text. Records are yielded lazily: each list is yielded when it is created and filled
 * only as enumeration moves on.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal sealed class CsvLineReader
{
	public static IEnumerable<IList<string>> SplitRecords(string text, bool newRecordAtSeparator, char[] separators)
	{
		if (separators == null || separators.Length == 0)
		{
			separators = new char[1] { ',' };
		}
		Func<char, bool> isSeparator = (char ch) => Array.IndexOf(separators, ch) >= 0;
		Func<char, bool> isQuote = (char ch) => ch.Equals(StringTable.aun(-1748549318)[0]);
		StringBuilder field = new StringBuilder();
		List<string> record = null;
		bool inQuotes = false;
		for (int i = 0; i < text.Length; i++)
		{
			char ch = text[i];
			if (isSeparator(ch))
			{
				if (inQuotes)
				{
					field.Append(ch);
					continue;
				}
				// Without newRecordAtSeparator every field goes into one record; with it, each
				// separator starts a new record. Empty fields are dropped.
				if (record == null || newRecordAtSeparator)
				{
					yield return record = new List<string>();
				}
				if (field.Length > 0)
				{
					record.Add(field.ToString());
				}
				field.Length = 0;
			}
			else if (isQuote(ch))
			{
				if (inQuotes)
				{
					// Inside quotes, a quote ends quoted mode only when a separator follows, and
					// that separator is consumed with it; any other quote is kept as text.
					if (i < text.Length - 1 && isSeparator(text[i + 1]))
					{
						inQuotes = false;
						i++;
					}
					else
					{
						field.Append(ch);
					}
				}
				else
				{
					inQuotes = true;
				}
			}
			else
			{
				field.Append(ch);
			}
		}
		// Gives empty input a single empty record. The last field goes into the last record.
		if (record == null)
		{
			yield return record = new List<string>();
		}
		if (field.Length > 0)
		{
			record.Add(field.ToString());
		}
	}
}
