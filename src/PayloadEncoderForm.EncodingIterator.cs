/*
 * Turns one search string, lazily, into byte arrays that represent it under each encoding of a
 * sequence, returning one array per MoveNext call. The state field records where MoveNext stopped.
 * On resume, a switch either yields a follow-up form for the same encoding or returns to pulling
 * the next encoding: two shifted Base64 forms, little-endian UTF-16, and the data-escaped URL are
 * the follow-ups. The inner encoding enumerator persists across calls and is released at the end
 * of the sequence, by Dispose, or when MoveNext throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using PacketParser.Utils;
using SharedUtils.Pcap;
using ByteConverter = PacketParser.Utils.ByteConverter;

public sealed partial class PayloadEncoderForm : Form
{
	private sealed partial class PayloadEncodingIterator : IEnumerable<byte[]>, IEnumerable, IEnumerator<byte[]>, IDisposable, IEnumerator
	{
		// GeneratePayloads sets searchText, upperCase and encodings; MoveNext encodes text.
		internal string searchText;
		internal bool upperCase;
		internal IEnumerable<PayloadEncodings> encodings;
		/// <summary>
		/// state is 0 before the first MoveNext, -3 while running inside the encoding loop, -1 when
		/// finished, and 1 to 13 when suspended after a yield; GetEnumerator also checks for -2.
		/// </summary>
		private int state, initialThreadId;
		private byte[] current;
		/// <summary>
		/// shiftedBase64 and doubleShiftedBase64 hold the extra Base64 forms between the yields of
		/// states 2 and 3.
		/// </summary>
		private string text, shiftedBase64, doubleShiftedBase64;
		private IEnumerator<PayloadEncodings> encodingEnumerator;

		byte[] IEnumerator<byte[]>.Current => current;
		object IEnumerator.Current => current;
		void IEnumerator.Reset() => throw new NotSupportedException();

		IEnumerator<byte[]> IEnumerable<byte[]>.GetEnumerator()
		{
			// This instance is reused only if its state is -2 and the caller is on the creating
			// thread. Otherwise a copy with the same inputs is made, so enumerations don't share a
			// position; an instance built with state 0 is always copied.
			PayloadEncodingIterator iterator = state == -2 && initialThreadId == Environment.CurrentManagedThreadId ? this : new PayloadEncodingIterator(0) { searchText = searchText, upperCase = upperCase, encodings = encodings };
			iterator.state = 0;
			return iterator;
		}

		IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<byte[]>)this).GetEnumerator();

		// States -3 and 1 to 13 are inside the loop over the encodings.
		void IDisposable.Dispose()
		{
			if (state == -3 || state > 0) DisposeEncodingEnumerator();
		}

		private void DisposeEncodingEnumerator()
		{
			state = -1;
			encodingEnumerator?.Dispose();
		}

		[DebuggerHidden]
		public PayloadEncodingIterator(
			int state)
		{
			this.state = state;
			this.initialThreadId = Environment.CurrentManagedThreadId;
		}

		bool IEnumerator.MoveNext()
		{
			// handled stays false only when an exception leaves the try block, and the finally
			// block then disposes the encoding enumerator.
			bool handled = false;
			try
			{
				switch (this.state)
				{
					case 0:
						this.state = -1;
						this.text = this.searchText;
						if (this.upperCase)
						{
							this.text = this.text.ToUpperInvariant();
						}
						this.encodingEnumerator = this.encodings.GetEnumerator();
						this.state = -3;
						break;

					// States 2 and 3 yield the two shifted Base64 forms computed with the first
					// one, and state 4 then drops them.
					case 2:
						this.state = -3;
						this.current = Encoding.ASCII.GetBytes(this.shiftedBase64);
						this.state = 3;
						handled = true;
						return true;

					case 3:
						this.state = -3;
						this.current = Encoding.ASCII.GetBytes(this.doubleShiftedBase64);
						this.state = 4;
						handled = true;
						return true;

					case 4:
						this.state = -3;
						this.shiftedBase64 = null;
						this.doubleShiftedBase64 = null;
						break;

					// After the big-endian UTF-16 bytes, the little-endian form follows as a
					// second payload.
					case 7:
						this.state = -3;
						this.current = Encoding.Unicode.GetBytes(this.text);
						this.state = 8;
						handled = true;
						return true;

					// After the EscapeUriString form, the stricter EscapeDataString form follows.
					case 10:
						this.state = -3;
						this.current = Encoding.ASCII.GetBytes(Uri.EscapeDataString(this.text));
						this.state = 11;
						handled = true;
						return true;

					case 1:
					case 5:
					case 6:
					case 8:
					case 9:
					case 11:
					case 12:
					case 13:
						this.state = -3;
						break;

					// Any unlisted state, such as finished or not yet started, yields nothing
					// more.
					default:
						handled = true;
						return false;
				}
				while (this.encodingEnumerator.MoveNext())
				{
					PayloadEncodings encoding = this.encodingEnumerator.Current;
					if (encoding == PayloadEncodings.ASCII)
					{
						this.current = Encoding.ASCII.GetBytes(this.text);
						this.state = 1;
						handled = true;
						return true;
					}
					if (encoding == PayloadEncodings.Base64)
					{
						// Base64 is built from searchText, not text, so upper-casing does not
						// apply to it.
						string encoded = Convert.ToBase64String(Encoding.ASCII.GetBytes(this.searchText), Base64FormattingOptions.None);
						// Only characters fully set by the text's bits are kept: for 5 characters,
						// 40 bits give 40 / 6 = 6 characters, and the 7th, which would mix in
						// padding, is cut.
						encoded = encoded.Substring(0, this.searchText.Length * 8 / 6);
						this.shiftedBase64 = Convert.ToBase64String(Encoding.ASCII.GetBytes(StringTable.GetString(-1748549275) + this.searchText), Base64FormattingOptions.None);
						// For 6 characters the shifted form keeps (48 - 4) / 6 = 7 characters from
						// index 2, and the double-shifted form keeps (48 - 2) / 6 = 7 from index
						// 3.
						this.shiftedBase64 = this.shiftedBase64.Substring(2, (this.searchText.Length * 8 - 4) / 6);
						this.doubleShiftedBase64 = Convert.ToBase64String(Encoding.ASCII.GetBytes(StringTable.GetString(-1748542608) + this.searchText), Base64FormattingOptions.None);
						this.doubleShiftedBase64 = this.doubleShiftedBase64.Substring(3, (this.searchText.Length * 8 - 2) / 6);
						this.current = Encoding.ASCII.GetBytes(encoded);
						this.state = 2;
						handled = true;
						return true;
					}
					if (encoding == PayloadEncodings.UTF8)
					{
						this.current = Encoding.UTF8.GetBytes(this.text);
						this.state = 5;
						handled = true;
						return true;
					}
					if (encoding.ToString().StartsWith(StringTable.GetString(-1748542599)))
					{
						// The code page number is read from the enum name after its first 8
						// characters. A name past the prefix that is not a number makes int.Parse
						// throw, and the finally block then disposes the iterator.
						int codePage = int.Parse(encoding.ToString().Substring(8));
						this.current = Encoding.GetEncoding(codePage).GetBytes(this.text);
						this.state = 6;
						handled = true;
						return true;
					}
					if (encoding == PayloadEncodings.UTF16)
					{
						this.current = Encoding.BigEndianUnicode.GetBytes(this.text);
						this.state = 7;
						handled = true;
						return true;
					}
					if (encoding == PayloadEncodings.QuotedPrintable)
					{
						this.current = ByteConverter.ToQuotedPrintable(this.text).ToArray();
						this.state = 9;
						handled = true;
						return true;
					}
					if (encoding == PayloadEncodings.URL)
					{
						this.current = Encoding.ASCII.GetBytes(Uri.EscapeUriString(this.text));
						this.state = 10;
						handled = true;
						return true;
					}
					if (encoding == PayloadEncodings.HTML)
					{
						this.current = Encoding.ASCII.GetBytes(WebUtility.HtmlEncode(this.text));
						this.state = 12;
						handled = true;
						return true;
					}
					if (encoding == PayloadEncodings.DNS)
					{
						// Text without the string from the table yields no DNS payload for this
						// encoding.
						if (!this.text.Contains(StringTable.GetString(-1748538791)))
						{
							continue;
						}
						IdnMapping idnMapping = new IdnMapping();
						List<byte> list = new List<byte>();
						try
						{
							char[] separators = new char[] { '.' };
							// Outer dots are trimmed, IdnMapping converts the name to its ASCII
							// form, and each label is written with a length byte: labels a and bc
							// give 1, a, 2, b, c, with no trailing zero byte.
							string[] labels = idnMapping.GetAscii(this.text.Trim(separators)).Split(separators);
							for (int i = 0; i < labels.Length; i++)
							{
								string label = labels[i];
								// A label this long cannot be used, so the whole DNS payload is
								// dropped.
								if (label.Length > 255)
								{
									list = null;
									break;
								}
								if (label.Length > 0)
								{
									list.Add((byte)label.Length);
									list.AddRange(Encoding.ASCII.GetBytes(label));
								}
							}
						}
						catch
						{
							list = null;
						}
						// A failed conversion or a name with only empty labels skips DNS and moves
						// on to the next encoding.
						if (list == null || list.Count <= 0)
						{
							continue;
						}
						this.current = list.ToArray();
						this.state = 13;
						handled = true;
						return true;
					}
					// An encoding that no branch handles stops the sequence with an exception that
					// names it.
					throw new Exception(StringTable.GetString(-1748542647) + encoding.ToString());
				}
				// Once the encodings are exhausted, the enumerator is disposed and cleared, and
				// the state becomes -1.
				this.DisposeEncodingEnumerator();
				this.encodingEnumerator = null;
				handled = true;
				return false;
			}
			finally
			{
				if (!handled)
				{
					((IDisposable)this).Dispose();
				}
			}
		}
	}
}
