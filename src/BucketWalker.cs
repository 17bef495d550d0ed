/*
 * Scans a byte range for groups of ASCII decimal digits separated by non-digit bytes and lazily
 * yields a number at each accepted separator; it also reports a fixed name and says it is not
 * exclusive.
 */
using System;

internal sealed class BucketWalker : IIndexSource
{
	public string Description()
	{
		return "FTP_dataport_detector";
	}

	public string GetName()
	{
		return Description();
	}

	public System.Collections.Generic.IEnumerable<int> EnumerateIndices(byte[] data, int off, int len, DateTime timestamp, Codec.FlowDirection direction, int packetNumber)
	{
		if (data != null && off >= 0 && len > 0 && off <= data.Length && len <= data.Length - off)
		{
			int position = 0;
			int value = 0;
			char separator = '\0';
			int digitCount = 0;
			int port = 0;
			int digit;
			while (position < len)
			{
				digit = data[off + position] - 48;
				if (digit >= 0 && digit <= 9)
				{
					value = value * 10 + digit;
					digitCount++;
				}
				else
				{
					// Stops at a group of one digit or more than three digits, at a value above
					// 255, or when the previous separator was a comma and this byte is not value
					// 10. For example, "12,34," yields 12 and then stops at the second comma.
					if (digitCount <= 1 || digitCount > 3 || value > 255 || (separator == ',' && digit != -38))
					{
						break;
					}
					separator = (char)(digit + 48);
					digitCount = 0;
					if (port <= 256 && digit != -38)
					{
						port = port * 256 + value;
						yield return port;
						port = 0;
					}
					else if (port <= 256 && digit == -38)
					{
						port *= 256;
					}
					value = 0;
				}
				position++;
			}
		}
	}

	public bool IsExclusive()
	{
		return false;
	}
}
