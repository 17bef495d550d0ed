/*
 * Computes a SHA-1 digest incrementally. Bytes gather in a four-byte buffer until a full
 * big-endian word can be stored in the schedule; every sixteenth word triggers ProcessBlock, which
 * mixes the 64-byte block into the five chaining values h1 to h5. Callers feed data with Update or
 * BlockUpdate in any mix, then call DoFinal, which pads, appends the bit length, writes the
 * 20-byte digest and resets for reuse. Copy and RestoreFrom snapshot and restore the full state,
 * so a shared prefix can be hashed once and finished several ways.
 */
using System;
internal sealed class Hasher
{
   /// <summary>
   /// Holds up to three bytes of a partial word between calls; wordBufferOffset counts how many are
   /// filled.
   /// </summary>
   private byte[] wordBuffer;
   private int wordBufferOffset;
   /// <summary>
   /// Bytes fed since the last reset; Finish turns it into the bit length appended at the end.
   /// </summary>
   private long byteCount;
   private uint h1;
   private uint h2;
   private uint h3;
   private uint h4;
   private uint h5;
   /// <summary>
   /// Index of the next free slot among the first 16 schedule words; reaching 16 processes the
   /// block.
   /// </summary>
   private int wordOffset;
   /// <summary>
   /// Slots 0 to 15 hold the current block's words; slots 16 to 79 are recomputed from them in each
   /// ProcessBlock.
   /// </summary>
   private uint[] words = new uint[80];

   public Hasher()
   {
      this.wordBuffer = new byte[4];
      this.Reset();
   }

   public Hasher(Hasher other) => this.CopyFrom(other);

   public void Update(byte input)
   {
      this.wordBuffer[this.wordBufferOffset++] = input;
      if (this.wordBufferOffset == this.wordBuffer.Length)
      {
         this.ProcessWord(this.wordBuffer, 0);
         this.wordBufferOffset = 0;
      }
      ++this.byteCount;
   }

   /// <summary>
   /// Negative lengths count as zero. Bytes left over from earlier calls are topped up to a word
   /// first, whole words are then read straight from input, and a tail of up to three bytes is
   /// buffered for the next call.
   /// </summary>
   public void BlockUpdate(byte[] input, int offset, int length)
   {
      length = Math.Max(0, length);
      int position = 0;
      if (this.wordBufferOffset != 0)
      {
         while (position < length)
         {
            this.wordBuffer[this.wordBufferOffset++] = input[offset + position++];
            if (this.wordBufferOffset == 4)
            {
               this.ProcessWord(this.wordBuffer, 0);
               this.wordBufferOffset = 0;
               break;
            }
         }
      }
      // Rounds the remaining count down to a multiple of four. With 3 bytes already buffered and
      // length 10, one byte completes the word, position is 1, and (9 & -4) + 1 gives 9, so two
      // words are read directly and one byte is buffered.
      int wholeWordsEnd = (length - position & -4) + position;
      while (position < wholeWordsEnd)
      {
         this.ProcessWord(input, offset + position);
         position += 4;
      }
      while (position < length)
         this.wordBuffer[this.wordBufferOffset++] = input[offset + position++];
      this.byteCount += (long)length;
   }

   /// <summary>
   /// Pads as SHA-1 requires: a 128 byte, zero bytes up to the next word boundary, then the message
   /// length in bits in the last two words of a block. The length is captured before padding, so
   /// the marker is not counted: after 3 bytes it is 24, and the marker completes the first word
   /// with no zero bytes.
   /// </summary>
   public void Finish()
   {
      long bitLength = this.byteCount << 3;
      this.Update((byte)128);
      while (this.wordBufferOffset != 0)
         this.Update((byte)0);
      this.ProcessLength(bitLength);
      this.ProcessBlock();
   }

   /// <summary>
   /// Block size in bytes; GetDigestSize gives the 20-byte output size.
   /// </summary>
   public int GetByteLength() => 64;

   /// <summary>
   /// Allocates a new byte buffer and copies the schedule element by element, so the two instances
   /// share no arrays afterwards.
   /// </summary>
   private void CopyFrom(Hasher other)
   {
      this.wordBuffer = new byte[other.wordBuffer.Length];
      Buffer.BlockCopy(other.wordBuffer, 0, this.wordBuffer, 0, other.wordBuffer.Length);
      this.wordBufferOffset = other.wordBufferOffset;
      this.byteCount = other.byteCount;
      this.h1 = other.h1;
      this.h2 = other.h2;
      this.h3 = other.h3;
      this.h4 = other.h4;
      this.h5 = other.h5;
      Array.Copy(other.words, 0, this.words, 0, other.words.Length);
      this.wordOffset = other.wordOffset;
   }

   public int GetDigestSize() => 20;

   /// <summary>
   /// Touches neither the byte buffer nor byteCount, so the length Finish appends counts only bytes
   /// fed through Update and BlockUpdate.
   /// </summary>
   public void ProcessWord(byte[] input, int offset)
   {
      this.words[this.wordOffset] = Hasher.ReadUInt32BigEndian(input, offset);
      if (++this.wordOffset != 16)
         return;
      this.ProcessBlock();
   }

   /// <summary>
   /// Words 14 and 15 must be free for the length. If slot 14 is already taken (wordOffset 15),
   /// that block is processed first and the length goes into a fresh, zero-filled block.
   /// </summary>
   public void ProcessLength(long bitLength)
   {
      if (this.wordOffset > 14)
         this.ProcessBlock();
      this.words[14] = (uint)(bitLength >> 32);
      this.words[15] = (uint)bitLength;
   }

   /// <summary>
   /// Output needs 20 bytes of room from offset. The reset afterwards lets the instance hash a new
   /// message; the return value is the byte count written.
   /// </summary>
   public int DoFinal(byte[] output, int offset)
   {
      this.Finish();
      Hasher.WriteUInt32BigEndian(this.h1, output, offset);
      Hasher.WriteUInt32BigEndian(this.h2, output, offset + 4);
      Hasher.WriteUInt32BigEndian(this.h3, output, offset + 8);
      Hasher.WriteUInt32BigEndian(this.h4, output, offset + 12);
      Hasher.WriteUInt32BigEndian(this.h5, output, offset + 16);
      this.Reset();
      return 20;
   }

   /// <summary>
   /// Loads the SHA-1 starting values and clears all buffered bytes and schedule words.
   /// </summary>
   public void Reset()
   {
      this.byteCount = 0L;
      this.wordBufferOffset = 0;
      Array.Clear(this.wordBuffer, 0, this.wordBuffer.Length);
      this.h1 = 1732584193U;
      this.h2 = 4023233417U;
      this.h3 = 2562383102U;
      this.h4 = 271733878U;
      this.h5 = 3285377520U;
      this.wordOffset = 0;
      Array.Clear(this.words, 0, this.words.Length);
   }

   /// <summary>
   /// Choose: each bit comes from y where x has a 1 and from z where x has a 0.
   /// </summary>
   private static uint Choose(uint x, uint y, uint z) => x & y | ~x & z;

   private static uint Parity(uint x, uint y, uint z) => x ^ y ^ z;

   /// <summary>
   /// Majority: each bit takes the value held by at least two of the three inputs.
   /// </summary>
   private static uint Majority(uint x, uint y, uint z) => x & y | x & z | y & z;

   /// <summary>
   /// Expands the 16 block words into 80, then runs 80 steps in four stages of 20, each stage with
   /// its own function and constant. Each loop iteration performs five steps and shifts the roles
   /// of a to e, so no register swaps are needed.
   /// </summary>
   private void ProcessBlock()
   {
      for (int index = 16; index < 80; ++index)
      {
         uint mixed = this.words[index - 3] ^ this.words[index - 8] ^ this.words[index - 14] ^ this.words[index - 16];
         // Rotates left by one bit.
         this.words[index] = mixed << 1 | mixed >> 31;
      }
      uint a = this.h1;
      uint b = this.h2;
      uint c = this.h3;
      uint d = this.h4;
      uint e = this.h5;
      int wordIndex = 0;
      for (int round = 0; round < 4; ++round)
      {
         e += (a << 5 | a >> 27) + Hasher.Choose(b, c, d) + this.words[wordIndex++] + 1518500249U;
         b = b << 30 | b >> 2;
         d += (e << 5 | e >> 27) + Hasher.Choose(a, b, c) + this.words[wordIndex++] + 1518500249U;
         a = a << 30 | a >> 2;
         c += (d << 5 | d >> 27) + Hasher.Choose(e, a, b) + this.words[wordIndex++] + 1518500249U;
         e = e << 30 | e >> 2;
         b += (c << 5 | c >> 27) + Hasher.Choose(d, e, a) + this.words[wordIndex++] + 1518500249U;
         d = d << 30 | d >> 2;
         a += (b << 5 | b >> 27) + Hasher.Choose(c, d, e) + this.words[wordIndex++] + 1518500249U;
         c = c << 30 | c >> 2;
      }
      for (int round = 0; round < 4; ++round)
      {
         e += (a << 5 | a >> 27) + Hasher.Parity(b, c, d) + this.words[wordIndex++] + 1859775393U;
         b = b << 30 | b >> 2;
         d += (e << 5 | e >> 27) + Hasher.Parity(a, b, c) + this.words[wordIndex++] + 1859775393U;
         a = a << 30 | a >> 2;
         c += (d << 5 | d >> 27) + Hasher.Parity(e, a, b) + this.words[wordIndex++] + 1859775393U;
         e = e << 30 | e >> 2;
         b += (c << 5 | c >> 27) + Hasher.Parity(d, e, a) + this.words[wordIndex++] + 1859775393U;
         d = d << 30 | d >> 2;
         a += (b << 5 | b >> 27) + Hasher.Parity(c, d, e) + this.words[wordIndex++] + 1859775393U;
         c = c << 30 | c >> 2;
      }
      for (int round = 0; round < 4; ++round)
      {
         e += (a << 5 | a >> 27) + Hasher.Majority(b, c, d) + this.words[wordIndex++] + 2400959708U;
         b = b << 30 | b >> 2;
         d += (e << 5 | e >> 27) + Hasher.Majority(a, b, c) + this.words[wordIndex++] + 2400959708U;
         a = a << 30 | a >> 2;
         c += (d << 5 | d >> 27) + Hasher.Majority(e, a, b) + this.words[wordIndex++] + 2400959708U;
         e = e << 30 | e >> 2;
         b += (c << 5 | c >> 27) + Hasher.Majority(d, e, a) + this.words[wordIndex++] + 2400959708U;
         d = d << 30 | d >> 2;
         a += (b << 5 | b >> 27) + Hasher.Majority(c, d, e) + this.words[wordIndex++] + 2400959708U;
         c = c << 30 | c >> 2;
      }
      for (int round = 0; round < 4; ++round)
      {
         e += (a << 5 | a >> 27) + Hasher.Parity(b, c, d) + this.words[wordIndex++] + 3395469782U;
         b = b << 30 | b >> 2;
         d += (e << 5 | e >> 27) + Hasher.Parity(a, b, c) + this.words[wordIndex++] + 3395469782U;
         a = a << 30 | a >> 2;
         c += (d << 5 | d >> 27) + Hasher.Parity(e, a, b) + this.words[wordIndex++] + 3395469782U;
         e = e << 30 | e >> 2;
         b += (c << 5 | c >> 27) + Hasher.Parity(d, e, a) + this.words[wordIndex++] + 3395469782U;
         d = d << 30 | d >> 2;
         a += (b << 5 | b >> 27) + Hasher.Parity(c, d, e) + this.words[wordIndex++] + 3395469782U;
         c = c << 30 | c >> 2;
      }
      // Adds the block's result into the chaining values, wrapping modulo 2^32 as uint arithmetic
      // does.
      this.h1 += a;
      this.h2 += b;
      this.h3 += c;
      this.h4 += d;
      this.h5 += e;
      // Clearing the block words lets a block padded by Finish find zeros in the slots it doesn't
      // fill; slots 16 to 79 are rewritten before every use.
      this.wordOffset = 0;
      Array.Clear(this.words, 0, 16);
   }

   private static void WriteUInt32BigEndian(uint value, byte[] output, int offset)
   {
      output[offset] = (byte)(value >> 24);
      output[offset + 1] = (byte)(value >> 16);
      output[offset + 2] = (byte)(value >> 8);
      output[offset + 3] = (byte)value;
   }

   /// <summary>
   /// Bytes 01 02 03 04 at offset give the word 0x01020304.
   /// </summary>
   private static uint ReadUInt32BigEndian(byte[] input, int offset) => (uint)input[offset] << 24 | (uint)input[offset + 1] << 16 | (uint)input[offset + 2] << 8 | (uint)input[offset + 3];

   /// <summary>
   /// Copy returns an independent snapshot; RestoreFrom overwrites this instance's state with
   /// another's.
   /// </summary>
   public Hasher Copy() => new Hasher(this);

   public void RestoreFrom(Hasher other) => this.CopyFrom(other);
}
