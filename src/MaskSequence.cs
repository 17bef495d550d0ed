using System.Collections.Generic;
using System;
internal sealed partial class MaskSequence : IIndexSource
{
   private uint counter;
   private readonly int[] primes = new int[24]
   {
      2,
      3,
      5,
      7,
      11,
      13,
      17,
      19,
      23,
      29,
      31,
      37,
      41,
      43,
      47,
      53,
      59,
      61,
      67,
      71,
      73,
      79,
      83,
      89
   };

   public MaskSequence() => this.counter = 0U;

   string IIndexSource.GetName() => StringTable.aun(-1748565537);

   /// <summary>
   /// Only this instance and the length reach the iterator; data, offset, timestamp, direction and
   /// packet index are ignored.
   /// </summary>
   IEnumerable<int> IIndexSource.EnumerateIndices(
      byte[] data,
      int offset,
      int length,
      DateTime timestamp,
      Codec.FlowDirection direction,
      int packetIndex)
   {
      return new MaskIterator(-2)
      {
         cbh = this,
         cbj = length
      };
   }

   public bool IsDynamic() => true;
}
