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

   public IEnumerable<int> EnumerateIndices(
      byte[] data,
      int offset,
      int length,
      DateTime timestamp,
      Codec.FlowDirection direction,
      int packetIndex)
   {
      // The timestamp argument is not handed to the enumerator.
      return new TableIndexEnumerator(-2)
      {
         bzz = this,
         cad = data,
         caf = offset,
         cah = length,
         cab = direction,
         bzy = packetIndex
      };
   }

   public bool IsDynamic() => false;
}
