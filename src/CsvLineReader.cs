using System;
using System.Collections.Generic;
using System.Text;

internal sealed class CsvLineReader
{
	public static IEnumerable<IList<string>> SplitRecords(string @as, bool by, char[] @do)
	{
		if (@do == null || @do.Length == 0)
		{
			@do = new char[1] { ',' };
		}
		Func<char, bool> func = (char ch) => Array.IndexOf(@do, ch) >= 0;
		Func<char, bool> func2 = (char ch) => ch.Equals(StringTable.aun(-1748549318)[0]);
		StringBuilder @in = new StringBuilder();
		List<string> ip = null;
		bool flag = false;
		int num = @as.Length;
		for (int i = 0; i < num; i++)
		{
			char ch = @as[i];
			if (func(ch))
			{
				if (flag)
				{
					@in.Append(ch);
					continue;
				}
				if (ip == null || by)
				{
					yield return ip = new List<string>();
				}
				if (@in.Length > 0)
				{
					ip.Add(@in.ToString());
				}
				@in.Length = 0;
			}
			else if (func2(ch))
			{
				if (flag)
				{
					if (i < num - 1 && func(@as[i + 1]))
					{
						flag = false;
						i++;
					}
					else
					{
						@in.Append(ch);
					}
				}
				else
				{
					flag = true;
				}
			}
			else
			{
				@in.Append(ch);
			}
		}
		if (ip == null)
		{
			yield return ip = new List<string>();
		}
		if (@in.Length > 0)
		{
			ip.Add(@in.ToString());
		}
	}
}
