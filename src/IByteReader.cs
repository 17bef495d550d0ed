/*
 * Abstract byte-stream base where subclasses supply seeking and length. ReadByte and WriteByte
 * wrap Read and Write with one-byte buffers. Close and Dispose reach the same Dispose(true) call
 * with finalization suppressed, so cleanup belongs in an override of Dispose(bool).
 */
using System;
internal abstract partial class IByteReader : IDisposable
{
   public abstract bool CanSeek();

   public abstract void SetLength(long length);

   public abstract long Seek(long offset, int origin);

   public abstract void SetPosition(long position);

   public virtual void Close()
   {
      this.Dispose(true);
      GC.SuppressFinalize(this);
   }

   public void Dispose() => this.Close();

   protected virtual void Dispose(bool disposing)
   {
   }

   public virtual int ReadByte()
   {
      byte[] buffer = new byte[1];
      // A read returning 0 gives -1; otherwise the byte comes back as 0 to 255.
      return this.Read(buffer, 0, 1) != 0 ? (int)buffer[0] : -1;
   }

   public virtual void WriteByte(byte value)
   {
      byte[] buffer = new byte[1];
      buffer[0] = value;
      this.Write(buffer, 0, 1);
   }
}
