using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
internal sealed partial class MaskSequence : IIndexSource
{
   private uint mask;
   private readonly int[] divisors = new int[24]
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

   public MaskSequence() => this.mask = 0U;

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
         givenOwner = this,
         givenLength = length
      };
   }

   public bool IsDynamic() => true;

   private sealed partial class MaskIterator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
   {
      internal MaskSequence owner, givenOwner;
      internal int length, givenLength;

      protected override void Bind() { owner = givenOwner; length = givenLength; }

      [DebuggerHidden]
      public MaskIterator(
         int state)
      {
         this.state = state;
         this.initialThreadId = Environment.CurrentManagedThreadId;
      }

      bool IEnumerator.MoveNext()
      {
         switch (this.state)
         {
            case 0:
            {
               this.state = -1;
               // The mask is a sliding window of bits. The previous 5 bits move down and the
               // new 5 divisibility bits fill bits 5 to 9, so each result encodes this length
               // and the one before it.
               this.owner.mask >>= 5;
               uint bits = 0U;
               for (int i = 0; i < 5; i++)
               {
                  // Bit i is set when the length is divisible by divisors[i]. A zero divisor
                  // would throw here.
                  if (this.length % this.owner.divisors[i] == 0)
                  {
                     bits |= 1U << i;
                  }
               }
               this.owner.mask |= bits << 5;
               this.current = (int)this.owner.mask;
               this.state = 1;
               return true;
            }

            case 1:
               this.state = -1;
               break;
         }
         return false;
      }
   }
}
