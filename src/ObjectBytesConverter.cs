/*
 * Turns integers, bytes and arrays of them into big-endian byte arrays, and runs the result
 * through a block transform. EncryptBytes pads the data to whole blocks and applies ArrayMixer.dyg
 * with the key to every full four-byte group. It then hands each block to the transform with the
 * given random generator. EncryptValue converts both the value and the key with ToBytes first.
 */
using System;
using System.IO;
using System.Security.Cryptography;

internal static class ObjectBytesConverter
{
  public static byte[] EncryptValue(object value, ulong key, IBlockTransform transform, RandomNumberGenerator rng)
  {
    return EncryptBytes(ToBytes(value), ToBytes(key), transform, rng);
  }

  public static byte[] EncryptBytes(byte[] data, byte[] key, IBlockTransform transform, RandomNumberGenerator rng)
  {
    int length = data.Length;
    if (length == 0)
    {
      throw new ArgumentException();
    }

    int blockSize = transform.GetOutputSize();
    int transformedBlockSize = transform.GetInputSize();
    int remainder = length % blockSize;
    // Ceiling division: 20 bytes with a block size of 8 give a remainder of 4 and 3 blocks.
    int blockCount = (length + (blockSize - 1)) / blockSize;

    byte[] padded;
    if (remainder == 0)
    {
      padded = new byte[length];
      Buffer.BlockCopy(data, 0, padded, 0, length);
    }
    else
    {
      // Fill bytes come from PasswordDerivation over the data and key, with 200 iterations when
      // fewer than 8 bytes spill into the last block and 1 otherwise.
      int iterations = GetIterationCount(remainder);
      byte[] padding = new PasswordDerivation(data, key, iterations).GetBytes(blockSize);
      if (blockCount == 1)
      {
        padded = padding;
      }
      else
      {
        padded = new byte[blockSize * blockCount];
        // The derived block goes at the end and the data is then copied over the front, so only
        // the gap after the data keeps derived bytes.
        Buffer.BlockCopy(padding, 0, padded, blockSize * (blockCount - 1), blockSize);
      }
      Buffer.BlockCopy(data, 0, padded, 0, data.Length);
    }

    // padded.Length / 4 * 4 rounds down to a multiple of four, so a trailing one to three bytes
    // are left out of dyg.
    ArrayMixer.dyg(padded, 0, padded.Length / 4 * 4, key);

    byte[] output = new byte[transform.GetInputSize() * blockCount];
    for (int block = 0; block < blockCount; block++)
    {
      transform.TransformBlock(padded, blockSize * block, blockSize, output, transformedBlockSize * block, rng);
    }
    return output;
  }

  private static int GetIterationCount(int remainder)
  {
    if (remainder < 8)
    {
      return 200;
    }
    return 1;
  }

  public static byte[] ToBytes(object value)
  {
    if (value is sbyte)
    {
      return new byte[] { (byte)(sbyte)value };
    }
    if (value is byte)
    {
      return new byte[] { (byte)value };
    }
    if (value is int)
    {
      return ToBytes((int)value);
    }
    if (value is uint)
    {
      return ToBytes((uint)value);
    }
    if (value is long)
    {
      return ToBytes((long)value);
    }
    if (value is ulong)
    {
      return ToBytes((ulong)value);
    }

    // A byte array is returned as the same reference. Other arrays are flattened element by
    // element, recursively, and any other type throws InvalidOperationException.
    byte[] bytes = value as byte[];
    if (bytes != null)
    {
      return bytes;
    }

    Array array = value as Array;
    if (array != null)
    {
      MemoryStream stream = new MemoryStream();
      foreach (object element in array)
      {
        byte[] elementBytes = ToBytes(element);
        stream.Write(elementBytes, 0, elementBytes.Length);
      }
      return stream.ToArray();
    }

    throw new InvalidOperationException();
  }

  private static byte[] ToBytes(int value)
  {
    // Most significant byte first: 0x01020304 gives 01 02 03 04.
    byte[] result = new byte[] { 0, 0, 0, (byte)value };
    result[2] = (byte)(value >> 8);
    result[1] = (byte)(value >> 16);
    result[0] = (byte)(value >> 24);
    return result;
  }

  private static byte[] ToBytes(uint value)
  {
    byte[] result = new byte[] { 0, 0, 0, (byte)value };
    result[2] = (byte)(value >> 8);
    result[1] = (byte)(value >> 16);
    result[0] = (byte)(value >> 24);
    return result;
  }

  private static byte[] ToBytes(long value)
  {
    byte[] result = new byte[8];
    result[7] = (byte)value;
    result[6] = (byte)(value >> 8);
    result[5] = (byte)(value >> 16);
    result[4] = (byte)(value >> 24);
    result[3] = (byte)(value >> 32);
    result[2] = (byte)(value >> 40);
    result[1] = (byte)(value >> 48);
    result[0] = (byte)(value >> 56);
    return result;
  }

  private static byte[] ToBytes(ulong value)
  {
    byte[] result = new byte[8];
    result[7] = (byte)value;
    result[6] = (byte)(value >> 8);
    result[5] = (byte)(value >> 16);
    result[4] = (byte)(value >> 24);
    result[3] = (byte)(value >> 32);
    result[2] = (byte)(value >> 40);
    result[1] = (byte)(value >> 48);
    result[0] = (byte)(value >> 56);
    return result;
  }
}
