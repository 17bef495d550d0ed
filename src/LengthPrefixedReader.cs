/*
 * Reads a length-prefixed frame: four header bytes passed through ded give the payload length, dee
 * turns that into the frame size, and the payload after the four-byte header is returned.
 * UnwrapPrefixed does the same on a buffer already in memory.
 */
using System;

internal sealed class LengthPrefixedReader : ByteStreamBase
{
  public LengthPrefixedReader(byte[] octets, long scale) : base(octets, scale) { }

  public byte[] ReadLengthPrefixed(IByteReader reader, ReadOptions options)
  {
    var signature = new byte[4];
    ReadFully(reader, signature, 0, signature.Length);
    int lenHeaderValue = ByteStreamBase.ded(ded(signature, false), 0);
    int frameLength = ByteStreamBase.dee(lenHeaderValue);
    var frame = new byte[frameLength];
    // The header is copied to the front afterwards so ded runs over the whole frame, header
    // included.
    ReadFully(reader, frame, 4, frameLength - 4);
    Buffer.BlockCopy(signature, 0, frame, 0, 4);
    byte[] decoded = ded(frame, false);
    byte[] payload = new byte[lenHeaderValue];
    Buffer.BlockCopy(decoded, 4, payload, 0, lenHeaderValue);
    return payload;
  }

  public byte[] UnwrapPrefixed(byte[] data)
  {
    byte[] decoded = ded(data, false);
    int lenHeader = ByteStreamBase.ded(decoded, 0);
    byte[] payload = new byte[lenHeader];
    Buffer.BlockCopy(decoded, 4, payload, 0, lenHeader);
    return payload;
  }

  private static void ReadFully(IByteReader reader, byte[] buffer, int offset, int? count)
  {
    int bytesRemaining = count.HasValue ? count.Value : buffer.Length - offset;
    int bytesRead;
    // Loops until the read call returns zero or less; a short source leaves the rest of the buffer
    // zeroed.
    while ((bytesRead = reader.__ndaae906b01be15ef0d277d2c(buffer, offset, bytesRemaining)) > 0)
    {
      offset += bytesRead;
      bytesRemaining -= bytesRead;
    }
  }
}
