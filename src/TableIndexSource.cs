using System;
using System.Collections.Generic;
internal sealed partial class TableIndexSource : IIndexSource
{
   private readonly int tableNumber = 1;

   /// <summary>
   /// Replaces the field initializer's 1.
   /// </summary>
   public TableIndexSource(int tableNumber) => this.tableNumber = tableNumber;

   /// <summary>
   /// Appending the number gives each table a distinct name.
   /// </summary>
   public string GetName() => StringTable.aun(-1748562232) + this.tableNumber.ToString();

   /// <summary>
   /// Reads only the packet whose index is the table number: each of its first 32 bytes takes 16
   /// slots for its folded nibble, server-to-client bytes in the upper half. The timestamp is not
   /// read.
   /// </summary>
   public IEnumerable<int> EnumerateIndices(
      byte[] data,
      int offset,
      int length,
      DateTime timestamp,
      Codec.FlowDirection direction,
      int packetIndex)
   {
      if (packetIndex != this.tableNumber)
         yield break;
      int half = Codec.CodecLimits.GetVectorSize() / 2;
      for (int i = 0; i < length && i < half / 16 && offset + i < data.Length; i++)
         yield return (direction == Codec.FlowDirection.ServerToClient ? half : 0) + i * 16 + HashHelper.FoldNibble(data[offset + i]);
   }

   public bool IsDynamic() => false;
}
