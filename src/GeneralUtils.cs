using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using PacketParser.Utils;
using System.Net;
internal sealed partial class GeneralUtils
{
   /// <summary>
   /// ToUnixTime subtracts this without converting, so callers must pass UTC times; a local time
   /// would be off by its UTC offset.
   /// </summary>
   public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
   /// <summary>
   /// Treats data as a ring of the given length, so the offset wraps. With length 10 and offset 9,
   /// the bytes come from positions 9 and 0.
   /// </summary>
   public static ushort ReadUInt16Circular(IEnumerable<byte> data, long offset, int length, bool littleEndian)
   {
      byte[] bytes = new byte[2];
      bytes[0] = data.ElementAt<byte>((int)(offset % length));
      bytes[1] = data.ElementAt<byte>((int)((offset + 1L) % length));
      // Bytes are swapped only when the requested order differs from the machine's.
      if (littleEndian != BitConverter.IsLittleEndian)
         Array.Reverse(bytes);
      return BitConverter.ToUInt16(bytes, 0);
   }

   /// <summary>
   /// At least four bytes must remain after offset; a shorter array makes BitConverter throw.
   /// </summary>
   public static uint ReadUInt32(IEnumerable<byte> data, int offset, bool littleEndian)
   {
      byte[] bytes = data.Skip<byte>(offset).Take<byte>(4).ToArray<byte>();
      if (littleEndian != BitConverter.IsLittleEndian)
         Array.Reverse(bytes);
      return BitConverter.ToUInt32(bytes, 0);
   }

   /// <summary>
   /// At least two bytes must remain after offset; a shorter array makes BitConverter throw.
   /// </summary>
   public static ushort ReadUInt16(IEnumerable<byte> data, int offset, bool littleEndian)
   {
      byte[] bytes = data.Skip<byte>(offset).Take<byte>(2).ToArray<byte>();
      if (littleEndian != BitConverter.IsLittleEndian)
         Array.Reverse(bytes);
      return BitConverter.ToUInt16(bytes, 0);
   }

   /// <summary>
   /// The cast drops fractional seconds, so 1.9 s after the epoch gives 1.
   /// </summary>
   public static uint ToUnixTime(DateTime time) => (uint)time.Subtract(GeneralUtils.UnixEpoch).TotalSeconds;

   /// <summary>
   /// Returns the longest prefix shared by every string, so {"abc", "abd"} gives "ab". The set must
   /// hold at least one string, because ElementAt(0) is read unconditionally.
   /// </summary>
   public static string GetCommonPrefix(ISet<string> values)
   {
      int position;
      int minLength = int.MaxValue;
      foreach (string value in values)
      {
         if (value.Length < minLength)
            minLength = value.Length;
      }
      // Columns are compared only up to the shortest length, so no string is indexed past its end.
      for (position = 0; position < minLength; ++position)
      {
         for (int index = 1; index < values.Count; ++index)
         {
            if (values.ElementAt<string>(index)[position] != values.ElementAt<string>(0)[position])
               return values.ElementAt<string>(0).Substring(0, position);
         }
      }
      return values.ElementAt<string>(0).Substring(0, minLength);
   }

   /// <summary>
   /// Each step clears the lowest set bit, so the loop runs once per set bit. For example, 12
   /// (1100) becomes 8 and then 0, giving 2. Negative inputs also end; -1 gives 32.
   /// </summary>
   public static int CountSetBits(int value)
   {
      int count = 0;
      while (value != 0)
      {
         value &= value - 1;
         ++count;
      }
      return count;
   }

   /// <summary>
   /// An item not currently placed on a strip has no parent, so defaultValue is returned.
   /// </summary>
   public static void FindToolStripItemTag<T>(
      ToolStripItem item,
      out T tag,
      T defaultValue)
      where T : class
   {
      GeneralUtils.FindToolStripTag<T>(item.GetCurrentParent(), out tag, defaultValue);
   }

   /// <summary>
   /// Walks up nested ToolStrip parents to the first Tag of type T. It stops with defaultValue at a
   /// parent that is not a ToolStrip.
   /// </summary>
   public static void FindToolStripTag<T>(
      ToolStrip toolStrip,
      out T tag,
      T defaultValue)
      where T : class
   {
      if (toolStrip == null)
      {
         tag = defaultValue;
      }
      else
      {
         if (toolStrip.Tag != null && toolStrip.Tag is T)
         {
            tag = toolStrip.Tag as T;
         }
         else
         {
            if (toolStrip.Parent is ToolStrip)
               GeneralUtils.FindToolStripTag<T>(toolStrip.Parent as ToolStrip, out tag, defaultValue);
            else
               tag = defaultValue;
         }
      }
   }

   /// <summary>
   /// Same search over the Control.Parent chain, ending with defaultValue at the top-level control.
   /// </summary>
   public static void FindControlTag<T>(
      Control control,
      out T tag,
      T defaultValue)
      where T : class
   {
      if (control == null)
      {
         tag = defaultValue;
      }
      else
      {
         if (control.Tag != null && control.Tag is T)
         {
            tag = control.Tag as T;
         }
         else
         {
            if (control.Parent != null)
               GeneralUtils.FindControlTag<T>(control.Parent, out tag, defaultValue);
            else
               tag = defaultValue;
         }
      }
   }

   public static IEnumerable<PacketRecord> GetOrderedRecords(IList<PacketPipeline> pipelines, int windowSize, Func<bool> isCancelled) => new OrderedRecordEnumerator(-2)
   {
      pipelines = pipelines,
      windowSize = windowSize,
      isCancelled = isCancelled
   };

   /// <summary>
   /// Three patterns are removed before conversion, and the prefix is added only when absent. Input
   /// with or without it therefore parses the same.
   /// </summary>
   public static byte[] ParseHexString(string hex)
   {
      hex = Regex.Replace(hex, StringTable.aun(-1748550709), string.Empty);
      hex = Regex.Replace(hex, StringTable.aun(-1748547650), string.Empty);
      hex = Regex.Replace(hex, StringTable.aun(-1748550703), string.Empty);
      if (!hex.StartsWith(StringTable.aun(-1748556034)))
         hex = StringTable.aun(-1748556034) + hex;
      return ByteConverter.ToByteArrayFromHexString(hex);
   }

   public static string GetAsciiString(byte[] data, int offset, int length, bool stopAtNull) => StringManglerUtil.GetAsciiString(data, offset, length, stopAtNull);

   /// <summary>
   /// Share of total not yet used, clamped at 0 when used exceeds total. Used 30 of 120 gives 75.
   /// </summary>
   public static double GetPercentageRemaining(double used, double total)
   {
      double percentage = 100 * (total - used) / total;
      return percentage < 0.0 ? 0.0 : percentage;
   }

   /// <summary>
   /// Looks the type up on every call and lets lookup exceptions propagate, whereas
   /// RuntimeTypeCheck caches one result.
   /// </summary>
   public static bool HasRuntimeType() => Type.GetType(StringTable.aun(-1748539267)) != null;

   public static bool Is64BitProcess() => Environment.Is64BitProcess;

   public static IEnumerable<IList<string>> ParseDelimited(string text, char[] separators) => new CsvLineEnumerator(-2)
   {
      text = text,
      separators = separators
   };

   /// <summary>
   /// Averages positive intervals lying strictly within median ± median*tolerance. For 10, 11, 12
   /// and 50 ticks with tolerance 0.5, the median is 11 and the window is 5.5–16.5, so the result
   /// is 11.
   /// </summary>
   public static TimeSpan GetTrimmedAverage(IEnumerable<TimeSpan> intervals, double tolerance)
   {
      // Zero and negative spans are dropped, and the SortedSet also collapses duplicates, so
      // repeated equal intervals count once.
      SortedSet<TimeSpan> sorted = new SortedSet<TimeSpan>(intervals.Where<TimeSpan>(span => span > TimeSpan.Zero));
      if (sorted.Count > 0)
      {
         // With an even count this picks the lower of the two middle values.
         TimeSpan median = sorted.ElementAt<TimeSpan>((sorted.Count - 1) / 2);
         long medianTicks = median.Ticks;
         long sum = 0;
         int count = 0;
         foreach (TimeSpan interval in sorted)
         {
            long ticks = interval.Ticks;
            if (ticks > medianTicks - medianTicks * tolerance && ticks < medianTicks + medianTicks * tolerance)
            {
               sum += ticks;
               ++count;
            }
         }
         // Zero is returned when no interval is positive or none falls inside the window, as with
         // tolerance 0.
         if (count > 0)
            return new TimeSpan(sum / count);
      }
      return TimeSpan.Zero;
   }

   /// <summary>
   /// Fails, leaving result null, when parsing fails or the parsed value does not implement
   /// IComparable.
   /// </summary>
   public static bool TryParseComparable(string text, Type type, out IComparable result)
   {
      object parsed;
      if (GeneralUtils.TryParse(text, type, out parsed) && parsed is IComparable)
      {
         result = parsed as IComparable;
         return true;
      }
      result = null;
      return false;
   }

   /// <summary>
   /// Only the listed types are parsed; DateTime and double use the current culture. For any other
   /// type, result holds the raw text and true is returned only for string. DBNull succeeds only on
   /// null or empty text.
   /// </summary>
   public static bool TryParse(string text, Type type, out object result)
   {
      byte byteValue;
      if (type == typeof(byte) && byte.TryParse(text, out byteValue))
      {
         result = byteValue;
         return true;
      }
      DateTime dateValue;
      if (type == typeof(DateTime) && DateTime.TryParse(text, out dateValue))
      {
         result = dateValue;
         return true;
      }
      double doubleValue;
      if (type == typeof(double) && double.TryParse(text, out doubleValue))
      {
         result = doubleValue;
         return true;
      }
      short shortValue;
      if (type == typeof(short) && short.TryParse(text, out shortValue))
      {
         result = shortValue;
         return true;
      }
      ushort ushortValue;
      if (type == typeof(ushort) && ushort.TryParse(text, out ushortValue))
      {
         result = ushortValue;
         return true;
      }
      int intValue;
      if (type == typeof(int) && int.TryParse(text, out intValue))
      {
         result = intValue;
         return true;
      }
      uint uintValue;
      if (type == typeof(uint) && uint.TryParse(text, out uintValue))
      {
         result = uintValue;
         return true;
      }
      long longValue;
      if (type == typeof(long) && long.TryParse(text, out longValue))
      {
         result = longValue;
         return true;
      }
      TimeSpan timeSpanValue;
      if (type == typeof(TimeSpan) && TimeSpan.TryParse(text, out timeSpanValue))
      {
         result = timeSpanValue;
         return true;
      }
      IPAddress address;
      if (type == typeof(IPAddress) && IPAddress.TryParse(text, out address))
      {
         result = address;
         return true;
      }
      if (type == typeof(DBNull) && string.IsNullOrEmpty(text))
      {
         result = DBNull.Value;
         return true;
      }
      result = text;
      return type == typeof(string);
   }

   /// <summary>
   /// Repeatedly takes the earliest next record of all pipelines. Up to windowSize records are held
   /// back and released in timestamp order, so records slightly out of order in a file come out in
   /// order. isCancelled is asked every windowSize records whether to stop.
   /// </summary>
   private sealed class OrderedRecordEnumerator : IEnumerable<PacketRecord>
   {
      public IList<PacketPipeline> pipelines;
      public int windowSize;
      public Func<bool> isCancelled;

      public OrderedRecordEnumerator(int state)
      {
      }

      public IEnumerator<PacketRecord> GetEnumerator()
      {
         SortedList<Tuple<DateTime, long>, PacketRecord> window = new SortedList<Tuple<DateTime, long>, PacketRecord>();
         for (long count = 0; ; count++)
         {
            if (isCancelled != null && count % windowSize == 0 && isCancelled())
               yield break;
            PacketPipeline earliest = null;
            DateTime earliestTime = DateTime.MaxValue;
            foreach (PacketPipeline pipeline in pipelines)
            {
               PacketRecord next = pipeline.ReadNext();
               if (next != null && (earliest == null || next.GetCaptureRecord().GetHeader().GetTimestamp() < earliestTime))
               {
                  earliest = pipeline;
                  earliestTime = next.GetCaptureRecord().GetHeader().GetTimestamp();
               }
            }
            if (earliest != null)
               window.Add(Tuple.Create(earliestTime, count), earliest.Dequeue());
            else if (window.Count == 0)
               yield break;
            if (earliest == null || window.Count >= windowSize)
            {
               yield return window.Values[0];
               window.RemoveAt(0);
            }
         }
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
   }

   private sealed class CsvLineEnumerator : IEnumerable<IList<string>>
   {
      public string text;
      public char[] separators;

      public CsvLineEnumerator(int state)
      {
      }

      public IEnumerator<IList<string>> GetEnumerator()
      {
         foreach (string line in text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            yield return line.Split(separators);
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
   }
}
