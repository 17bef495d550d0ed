/*
 * Reads classic pcap capture files: the constructor reads the 24-byte global header, picks the
 * byte order from the signature, and keeps the time zone offset and link-layer type. ReadFrame
 * reads each 16-byte record header through ReadRecordHeader, then reads the captured packet bytes
 * that follow. ReadRecordHeader checks every timestamp and length and widens the file's start and
 * end times as records are read, so the order in which records are read changes which ones are
 * accepted. ReadFrameOffset finds the next plausible record by scanning byte by byte when the
 * position of a record is unknown.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SharedUtils.Pcap;

/// <summary>
/// The whole file serves as its single capture interface, so interface queries return this object.
/// </summary>
public sealed class PcapFile : CaptureFile, ICaptureInterface
{
  /// <summary>
  /// Upper bound for the captured and original lengths in record headers; ReadFrameOffset uses it
  /// as a ceiling as well.
  /// </summary>
  private const UInt32 maxSnapLen = 123456u;

  #region Constructors & Destructors
  internal PcapFile(string path, int number = 0) : base(path, number)
  {
    byte[] firstData;
    // Only the global header is read here, FirstRecordOffset bytes.
    using (FileStream fileStream = GetFile().OpenRead())
      firstData = ReadBytes(fileStream, FirstRecordOffset);

    // The signature is tried little-endian first, then big-endian; the matching order is used
    // for every later field. If neither order matches, the file is refused.
    UInt32 magicValue = GeneralUtils.ReadUInt32(firstData, 0, true);
    if (0xA1B2C3D4u == magicValue)
      littleEndian = true;
    else if (0xA1B2C3D4u == GeneralUtils.ReadUInt32(firstData, 0, false))
      littleEndian = false;
    else
      throw new InvalidDataException(StringTable.aun(-1748554226));

    // Offset 8 holds the time zone field, read with the detected byte order and cast to signed.
    timeZoneOffset = (Int32)GeneralUtils.ReadUInt32(firstData, 8, littleEndian);
    // Offset 20 holds the link-layer type, which DataLinkType maps through PcapFrame.
    network = GeneralUtils.ReadUInt32(firstData, 20, littleEndian);
  }
  #endregion


  #region Instance Properties
  private bool littleEndian;
  private int timeZoneOffset;
  private uint network;

  public PcapFrame.DataLinkTypeEnum DataLinkType
  {
    get { return PcapFrame.GetDataLinkType(network); }
  }


  public bool LittleEndian
  { get { return littleEndian; } }
  #endregion


  public override RecordHeader ReadFirstHeader()
  {
    using (FileStream fileStream = OpenStream(false))
    {
      fileStream.Position = FirstRecordOffset;
      // A failed timestamp or length check, or a header that is too short, yields null instead of
      // an exception.
      try
      {
        byte[] headerBytes;
        return ReadRecordHeader(fileStream, 1, out headerBytes);
      }
      catch (System.IndexOutOfRangeException) { return null; }
      catch (ErrorCodeException) { return null; }
    }
  }

  protected override CaptureRecord ReadFrame(FileStream fileStream, int number)
  {
    byte[] headerBytes;
    // Reading the header moves the stream to the packet data, so the captured bytes are read
    // straight after it.
    RecordHeader header = ReadRecordHeader(fileStream, number, out headerBytes);

    // Variable length Packet Data
    byte[] packetData = ReadBytes(fileStream,
      (int)header.GetCapturedLength());

    return new CaptureRecord(this, header, packetData, headerBytes);
  }

  internal RecordHeader ReadRecordHeader(FileStream fileStream, int number, out byte[] headerBytes)
  {
    DateTime? timestamp;
    long frameOffset = fileStream.Position;

    // 32-bit seconds, microseconds, captured length and original length
    headerBytes = ReadBytes(fileStream, sizeof(Int32) * 4);
    UInt64 seconds = GeneralUtils.ReadUInt32(headerBytes, 0, LittleEndian);
    Int64 microseconds = GeneralUtils.ReadUInt32(headerBytes, 4, LittleEndian);
    // A tick is 100 ns, so seconds = 2 and microseconds = 500000 give (2000000 + 500000) * 10 =
    // 25000000 ticks, which is 2.5 s after the epoch.
    Int64 timestampTicks = ((Int64)seconds * 1000000L + microseconds) * 10L;
    timestamp = GeneralUtils.UnixEpoch.AddTicks(timestampTicks);

    // A start time of DateTime.MinValue means no record has been read yet, so the first record
    // sets both bounds.
    if (GetStartTime().Equals(DateTime.MinValue))
    {
      SetStartTime(timestamp.Value);
      SetEndTime(timestamp.Value);
    }
    else if (timestamp.Value < GetStartTime())
    {
      // An earlier timestamp moves the start back only if it falls within ClockSkewLimit of the
      // start; one further back is refused.
      if (timestamp.Value.Add(CaptureRecord.ClockSkewLimit) < GetStartTime())
      {
        ErrorCodeException exc = new ErrorCodeException(frameOffset,
          StringTable.aun(-1748557497) +
          timestamp.Value.ToString());
        exc.SetDetail(fileStream.Name);
        throw exc;
      }
      else
        SetStartTime(timestamp.Value);
    }
    // A later timestamp extends the end within ClockSkewLimit, and a larger jump is refused.
    if (timestamp.Value > GetEndTime())
    {
      if (timestamp.Value > GetEndTime().Add(CaptureRecord.ClockSkewLimit))
      {
        ErrorCodeException exc = new ErrorCodeException(frameOffset,
          StringTable.aun(-1748557497) +
          timestamp.Value.ToString());
        exc.SetDetail(fileStream.Name);
        throw exc;
      }
      else
        SetEndTime(timestamp.Value);
    }
    else if (timestamp.Value.Add(CaptureRecord.ClockSkewLimit) < GetEndTime())
    {
      // A timestamp that is not after the end but lies more than ClockSkewLimit before it is also
      // refused, so records may step backward only within the skew limit.
      ErrorCodeException exc = new ErrorCodeException(frameOffset,
        StringTable.aun(-1748557497) +
        timestamp.Value.ToString());
      exc.SetDetail(fileStream.Name);
      throw exc;
    }

    UInt32 capturedLength = GeneralUtils.ReadUInt32(headerBytes, 8, LittleEndian);
    UInt32 originalLength = GeneralUtils.ReadUInt32(headerBytes, 12, LittleEndian);
    if (capturedLength > maxSnapLen) {
      ErrorCodeException exc = new ErrorCodeException(frameOffset, StringTable.aun(-1748557475) + capturedLength.ToString()
        + StringTable.aun(-1748557643) + maxSnapLen.ToString());
      exc.SetDetail(fileStream.Name);
      throw exc;
    }
    if (originalLength > maxSnapLen) {
      ErrorCodeException exc = new ErrorCodeException(frameOffset, StringTable.aun(-1748557683) + originalLength.ToString()
        + StringTable.aun(-1748557643) + maxSnapLen.ToString());
      exc.SetDetail(fileStream.Name);
      throw exc;
    }
    // The captured length may exceed the original length by up to 16 bytes: 100 against 90 passes,
    // while 110 against 90 throws.
    if (capturedLength > originalLength)
      if(capturedLength - originalLength > 16) {
        ErrorCodeException exc = new ErrorCodeException(frameOffset,
          StringTable.aun(-1748557475) + capturedLength.ToString() +
          StringTable.aun(-1748557595) + originalLength.ToString() +
          StringTable.aun(-1748537584));
        exc.SetDetail(fileStream.Name);
        throw exc;
      }

    return new RecordHeader(this, frameOffset, number, (DateTime)timestamp,
      capturedLength, originalLength);
  }

  /// <summary>
  /// Slides a 4-byte window forward one byte at a time and treats it as a seconds field. A
  /// candidate is accepted when the value lies strictly between start minus 365 days and end plus
  /// 365 days, and the next 12 bytes give captured &lt;= original &lt; maxSnapLen. Returns -1 at
  /// end of stream.
  /// </summary>
  protected override Int64 ReadFrameOffset(FileStream fileStream,
    Int64 offset)
  {
    if (fileStream.Position != offset)
      fileStream.Position = offset;
    Queue<byte> shifter = new Queue<byte>(
      ReadBytes(fileStream, 4)
      );
    TimeSpan year = TimeSpan.FromDays(365);
    UInt32 maybeTimestamp;
    Int32 readByte;
    UInt32 floorTime = GeneralUtils.ToUnixTime(
      GetStartTime().Subtract(year));
    UInt32 ceilingTime = GeneralUtils.ToUnixTime(
      GetEndTime().Add(year));

    do
    {
      byte[] byteArray = shifter.ToArray();
      maybeTimestamp = GeneralUtils.ReadUInt32(byteArray, 0, littleEndian);

      if (maybeTimestamp > floorTime)
        if (maybeTimestamp < ceilingTime)
        {
          byte[] caplenChecker = ReadBytes(fileStream, sizeof(UInt32) * 3); // microseconds + captured length + original length
          // Index 4 of the following 12 bytes holds the captured length and index 8 holds the
          // original length.
          UInt32 captured = GeneralUtils.ReadUInt32(caplenChecker, sizeof(UInt32), littleEndian);
          UInt32 actual = GeneralUtils.ReadUInt32(caplenChecker, sizeof(UInt32) * 2, littleEndian);
          if (captured <= actual && actual < maxSnapLen)
            return offset;
        }

      // The check may have read past the window, so the stream returns to just after it. With
      // offset 100 the window covers 100..103, the next byte is read from 104, and offset becomes
      // 101.
      if (fileStream.Position != offset + 0x04)
        fileStream.Position = offset + 0x04;
      if ((readByte = fileStream.ReadByte()) < 0)
        return -1;
      ++offset;
      shifter.Dequeue();
      shifter.Enqueue((byte)readByte);
    } while (true);
  }

  /// <summary>
  /// The whole file is its only interface.
  /// </summary>
  public IEnumerable<ICaptureInterface> Interfaces
  {
    get { return new ICaptureInterface[] { this }; }
  }

  public int FirstRecordOffset
  {
    // The classic global header has a fixed size of 24 bytes.
    get { return 24; }
  }

  public override bool IsPcapNg
  {
    get { return false; }
  }

  public IList<string> Comments
  {
    get { return new string[0]; }
  }

  public long Offset
  {
    get { return 0L; }
  }

  public bool IsLittleEndian
  { get { return littleEndian; } }

  public PcapFrame.DataLinkTypeEnum GetDataLinkType() { return DataLinkType; }

  public override IEnumerable<ICaptureInterface> GetInterfaces() { return Interfaces; }

  public override int GetDataOffset() { return FirstRecordOffset; }

  CaptureFile ICaptureInterface.File
  {
    get { return this; }
  }
}
