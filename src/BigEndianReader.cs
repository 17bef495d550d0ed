using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed partial class BigEndianReader : IIndexSource
{
  public BigEndianReader()
  {
  }

  public string Description
  {
    get { return StringTable.aun(-1748562560); }
  }

  public string GetName() { return Description; }

  public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int length,
                                           DateTime timestamp,
                                           Codec.FlowDirection direction, int packetNumber)
  {
    // The packet number is passed so the iterator reads only the first two packets.
    return new BigEndianIterator(-2) { givenPayload = data, givenStart = offset, givenLength = length, givenPacketNumber = packetNumber };
  }

  public bool IsEnabled
  {
    // Reporting false marks this source as disabled even though it can still be enumerated.
    get { return false; }
  }

  private sealed partial class BigEndianIterator : IteratorBase<int>, IEnumerable<int>, IEnumerable, IEnumerator<int>, IDisposable, IEnumerator
  {
    internal byte[] payload, givenPayload;
    internal int start, givenStart, length, givenLength, packetNumber, givenPacketNumber;

    protected override void Bind() { payload = givenPayload; start = givenStart; length = givenLength; packetNumber = givenPacketNumber; }

    [DebuggerHidden]
    public BigEndianIterator(
      int state)
    {
      this.state = state;
      this.initialThreadId = Environment.CurrentManagedThreadId;
    }

    bool IEnumerator.MoveNext()
    {
      if (this.state != 0)
      {
        if (this.state != 1)
        {
          return false;
        }
        this.state = -1;
        return false;
      }
      this.state = -1;
      if (this.packetNumber >= 2)
      {
        return false;
      }
      // Payloads shorter than 4 bytes yield nothing. Otherwise up to 4 bytes are read as one
      // big-endian number.
      if (this.length < 4)
      {
        return false;
      }
      int value = 0;
      for (int i = 0; i < 4; i++)
      {
        if (i >= this.length)
        {
          break;
        }
        if (this.start + i >= this.payload.Length)
        {
          break;
        }
        // Four bytes shifted into an int can make it negative when the top byte is 0x80 or
        // more.
        value <<= 8;
        value += this.payload[this.start + i];
      }
      this.current = HashHelper.ReduceModulo(value, Codec.CodecLimits.GetHashBits(), true);
      this.state = 1;
      return true;
    }
  }
}
