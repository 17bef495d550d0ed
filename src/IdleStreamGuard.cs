/*
 * Frames messages over one base stream and shuts that stream down after ten minutes without reads
 * or writes. A writer sends its data in blocks of at most 255 bytes, each after a length byte, and
 * ends the message with a zero byte when closed. A reader joins the blocks back together and keeps
 * surplus bytes for its next Read. On Close it skips whatever is left up to the end marker.
 * Opening a new reader or writer closes the previous active one of that kind, and a ten-second
 * timer calls Shutdown once the idle limit has passed.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;

internal sealed partial class IdleStreamGuard
{
	internal sealed partial class GuardedStream : Stream, IDisposable
	{
		internal sealed class PendingOperation
		{
			public IAsyncResult asyncResult;

			public GuardedStream stream;
		}

		private IdleStreamGuard owner;

		private Stream inner;

		private bool isReader;

		private bool isOpen;

		/// <summary>
		/// Bytes taken from a block beyond the caller's count; the next Read returns them first.
		/// </summary>
		private List<byte> pending;

		/// <summary>
		/// Set once the end marker or the end of the base stream has been seen.
		/// </summary>
		private bool messageEnded;

		public override bool CanRead
		{
			get
			{
				return isReader;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return !isReader;
			}
		}

		public override long Length
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		public override long Position
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		[Obsolete("Use another constructor")]
		private GuardedStream()
			: base()
		{
			throw new Exception("KO");
		}

		internal GuardedStream(IdleStreamGuard guard, Stream baseStream, bool reader)
		{
			owner = guard;
			inner = baseStream;
			isReader = reader;
			pending = new List<byte>();
			isOpen = true;
		}

		public override void Flush()
		{
			if (isReader)
			{
				throw new NotImplementedException();
			}
			inner.Flush();
		}

		/// <summary>
		/// Fills the buffer from pending bytes, then from whole blocks, until count is reached, the
		/// message ends, or the stream is closed. It may return fewer than count, and 0 marks the
		/// end of the message; for example count 10 and a 25-byte block copy 10 bytes and keep 15
		/// in pending.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			owner.RecordActivity();
			if (isReader)
			{
				int total = 0;
				if (count > 0)
				{
					if (pending.Count > 0)
					{
						if (pending.Count < count)
						{
							Array.Copy(pending.ToArray(), 0, buffer, offset, pending.Count);
							total += pending.Count;
							pending.Clear();
						}
						else
						{
							Array.Copy(pending.Take(count).ToArray(), 0, buffer, offset, count);
							pending.RemoveRange(0, count);
							return count;
						}
					}
					// 256 bytes hold the largest block, whose one-byte length is at most 255.
					byte[] chunk = new byte[256];
					do
					{
						int chunkLength = ReadChunk(chunk);
						if (chunkLength == 0 || !isOpen)
						{
							break;
						}
						if (total + chunkLength <= count)
						{
							Array.Copy(chunk, 0, buffer, offset + total, chunkLength);
							total += chunkLength;
						}
						else
						{
							Array.Copy(chunk, 0, buffer, offset + total, count - total);
							pending.AddRange(chunk.Skip(count - total).Take(chunkLength - count + total));
							total = count;
						}
					}
					while (total < count);
				}
				return total;
			}
			throw new NotImplementedException();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotImplementedException();
		}

		public override void SetLength(long value)
		{
			throw new NotImplementedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			owner.RecordActivity();
			if (isReader)
			{
				throw new NotImplementedException();
			}
			if (!isOpen)
			{
				throw new ObjectDisposedException("CtrlStream");
			}
			// For example 600 bytes go out as blocks of 255, 255 and 90; a count of 0 writes
			// nothing, so it is never mistaken for the zero end marker.
			for (int blockLength = Math.Min(count, 255); blockLength > 0; blockLength = Math.Min(count, 255))
			{
				inner.WriteByte((byte)blockLength);
				inner.Write(buffer, offset, blockLength);
				offset += blockLength;
				count -= blockLength;
			}
		}

		/// <summary>
		/// The isOpen flag makes a second Close a no-op. A reader drains the rest of the message so
		/// the next one starts at a length byte, and a writer sends the end marker.
		/// </summary>
		public override void Close()
		{
			if (isOpen)
			{
				isOpen = false;
				if (isReader)
				{
					pending.Clear();
					byte[] chunk = new byte[256];
					while (ReadChunk(chunk) > 0)
					{
					}
				}
				else
				{
					inner.WriteByte(0);
					inner.Flush();
				}
				base.Close();
			}
		}

		public void Dispose()
		{
			// Stream.Dispose calls Close again, which the isOpen flag already turned into a no-op.
			Close();
			base.Dispose();
		}

		internal bool IsActive()
		{
			return isOpen;
		}

		/// <summary>
		/// Reads one block into the buffer and returns its length. The zero length byte that ends
		/// the message, or the end of the base stream, gives 0, and so does every call after it.
		/// </summary>
		internal int ReadChunk(byte[] buffer)
		{
			int length = messageEnded ? 0 : inner.ReadByte();
			if (length <= 0)
			{
				messageEnded = true;
				return 0;
			}
			for (int read = 0, count; read < length; read += count)
			{
				count = inner.Read(buffer, read, length - read);
				if (count <= 0)
				{
					// A block cut short by the end of the base stream throws, while a missing
					// length byte only ends the message.
					throw new EndOfStreamException();
				}
			}
			return length;
		}

		/// <summary>
		/// Hands this reader to the action and closes it afterwards, so the rest of the message is
		/// drained.
		/// </summary>
		internal void Consume(Action<Stream> action)
		{
			using (this)
			{
				action(this);
			}
		}
	}

	public sealed class StreamTimeoutException : IOException
	{
	}

	/// <summary>
	/// The timer first runs after 10 seconds and then every 10 seconds, so Shutdown comes between
	/// 10:00 and about 10:10 after the last activity.
	/// </summary>
	private readonly TimeSpan idleLimit = new TimeSpan(0, 10, 0);

	private Stream baseStream;

	private GuardedStream readStream;

	private GuardedStream writeStream;

	private bool isOpen;

	private string name;

	private Action onClosed;

	private DateTime lastActivity;

	private Timer watchdog;

	public IdleStreamGuard(Stream stream, Action closedCallback, string streamName = null)
	{
		isOpen = true;
		baseStream = stream;
		onClosed = closedCallback;
		name = streamName;
		lastActivity = DateTime.Now;
		watchdog = new Timer(OnTimer, null, 10000, 10000);
	}

	public bool IsOpen()
	{
		return isOpen;
	}

	public Stream BaseStream()
	{
		return baseStream;
	}

	private void OnTimer(object state)
	{
		if (lastActivity.Add(idleLimit) < DateTime.Now)
		{
			SharedUtils.Logger.Log("Watchdog Timeout", SharedUtils.Logger.EventLogEntryType.Information, false);
			Shutdown();
		}
	}

	public void RecordActivity()
	{
		lastActivity = DateTime.Now;
	}

	/// <summary>
	/// Closing the previous writer first sends its end marker before the new message begins.
	/// </summary>
	public Stream OpenWriteStream()
	{
		if (writeStream != null && writeStream.IsActive())
		{
			writeStream.Close();
		}
		writeStream = new GuardedStream(this, baseStream, false);
		return writeStream;
	}

	/// <summary>
	/// Closing the previous reader first drains its unread blocks, so the new reader starts at the
	/// next message.
	/// </summary>
	public Stream OpenReadStream()
	{
		if (readStream != null && readStream.IsActive())
		{
			readStream.Close();
		}
		readStream = new GuardedStream(this, baseStream, true);
		return readStream;
	}

	public void WithReadStream(Action<Stream> action)
	{
		((GuardedStream)OpenReadStream()).Consume(action);
	}

	public void Shutdown()
	{
		SharedUtils.Logger.Log("Enter Dispose()", SharedUtils.Logger.EventLogEntryType.Information, false);
		isOpen = false;
		// The timer is disposed before the base stream is closed, so the watchdog does not run
		// Shutdown again afterwards.
		if (watchdog != null)
		{
			watchdog.Dispose();
			watchdog = null;
		}
		baseStream.Close();
		onClosed();
	}
}
