/*
 * Holds one captured frame's metadata, payload and, when given, its raw block header, and
 * re-encodes that header for writing into a classic pcap or a pcapng file in either byte order.
 * Building a record also widens the owning file's start and end times, and it rejects timestamps
 * that lie further than ClockSkewLimit outside the range seen so far. EncodeHeader copies the
 * stored raw header when the source and target formats match, and otherwise builds a new header
 * from the timestamp and lengths.
 */
using System;

/// <summary>
/// Die Klasse repräsentiert den Eintrag in einem File-Index
/// </summary>
public sealed class CaptureRecord
{
    private readonly RecordHeader header;
    /// <summary>
    /// The header bytes as read from the file. The two copying branches of EncodeHeader clone this
    /// array, so they need it to have been passed to the constructor.
    /// </summary>
    private readonly byte[] rawHeader;
    private readonly byte[] payload;

    /// <summary>
    /// Creating a record changes file as a side effect. A start time of DateTime.MinValue marks a
    /// file with no records yet, and the first record sets both the start and the end to its own
    /// timestamp.
    /// </summary>
    internal CaptureRecord(CaptureFile file, RecordHeader recordHeader, byte[] data, byte[] raw = null)
    {
        header = recordHeader;
        payload = data;
        rawHeader = raw;

        // den letzten/ersten Zeitstempel in der Datei ist akutalisieren
        if (file.GetStartTime().Equals(DateTime.MinValue))
        {
            // der erste Eintrag
            file.SetStartTime(recordHeader.GetTimestamp());
            file.SetEndTime(recordHeader.GetTimestamp());
        }
        else
        {
            // A timestamp before the start moves the start back, but only if it lies within
            // ClockSkewLimit of it. Otherwise an ErrorCodeException is thrown that carries the
            // header offset and the file's full path.
            if (recordHeader.GetTimestamp() < file.GetStartTime())
            {
                if (recordHeader.GetTimestamp().Add(ClockSkewLimit) < file.GetStartTime())
                {
                    var error = new ErrorCodeException(recordHeader.GetOffset(), StringTable.Get(-1748557497) + recordHeader.GetTimestamp());
                    error.SetDetail(file.GetFile().FullName);
                    throw error;
                }
                file.SetStartTime(recordHeader.GetTimestamp());
            }

            // This end check runs even after the start was moved. A later timestamp extends the
            // end if it is within the limit, and an earlier or equal timestamp must still be no
            // more than the limit before the end.
            if (recordHeader.GetTimestamp() > file.GetEndTime())
            {
                if (recordHeader.GetTimestamp() > file.GetEndTime().Add(ClockSkewLimit))
                {
                    var error = new ErrorCodeException(recordHeader.GetOffset(), StringTable.Get(-1748557497) + recordHeader.GetTimestamp());
                    error.SetDetail(file.GetFile().FullName);
                    throw error;
                }
                file.SetEndTime(recordHeader.GetTimestamp());
            }
            else
            {
                if (recordHeader.GetTimestamp().Add(ClockSkewLimit) < file.GetEndTime())
                {
                    var error = new ErrorCodeException(recordHeader.GetOffset(), StringTable.Get(-1748557497) + recordHeader.GetTimestamp());
                    error.SetDetail(file.GetFile().FullName);
                    throw error;
                }
            }
        }
    }

    /// <summary>
    /// Computed once when the type is initialized, as the time from the Unix epoch to the current
    /// local time plus one day. Every record's timestamp is compared against the file's range with
    /// this margin.
    /// </summary>
    internal static readonly TimeSpan ClockSkewLimit = DateTime.Now.Subtract(GeneralUtils.UnixEpoch).Add(TimeSpan.FromDays(1));

    /// <summary>
    /// die Metadaten zu diesem Eintrag
    /// </summary>
    public RecordHeader GetHeader()
    {
        return header;
    }

    /// <summary>
    /// die genuschten Roh-Daten des Eintrag
    /// </summary>
    public byte[] GetPayload()
    {
        return payload;
    }

    /// <summary>
    /// The five-tuple of the frame's packet, parsed from the payload; null without an IP layer.
    /// </summary>
    public FlowUtils.FiveTuple GetFiveTuple()
    {
        // Each call parses the payload again through a new Frame and PacketRecord; nothing is
        // cached on the record.
        PacketParser.Frame frame = new PacketParser.Frame(header.GetTimestamp(), payload, PacketParser.PacketFactory.GetPacketType(header.GetSource().GetDataLinkType()), header.GetFrameNumber(), false, false);
        return new PacketRecord(this, frame).FiveTuple;
    }

    /// <summary>
    /// die nicht untersuchten Header-Daten des File-Index
    /// </summary>
    /// <param name="littleEndian"></param>
    /// <param name="pcapNg"></param>
    /// <param name="interfaceIndex"></param>
    public byte[] EncodeHeader(bool littleEndian, bool pcapNg, uint interfaceIndex)
    {
        // Classic source to classic target: the stored 16-byte header is cloned, and its four
        // 32-bit words are swapped only when the source and target byte orders differ.
        if (!pcapNg && !GetHeader().GetSource().File.IsPcapNg)
        {
            byte[] data = (byte[])rawHeader.Clone();
            if (littleEndian != GetHeader().GetSource().IsLittleEndian)
                //Drehen der Bytes in jedem 4-Byte-Wort
                for (int i = 0; i < 16; i += 4) Array.Reverse(data, i, 4);

            return data;
        }

        // Pcapng source to pcapng target: the stored 28-byte header is cloned and the interface
        // index at byte 8 is overwritten in the source byte order. Then all seven words are
        // swapped if the target order differs.
        if (pcapNg && GetHeader().GetSource().File.IsPcapNg)
        {
            byte[] data = (byte[])rawHeader.Clone();
            var interfaceIndexBytes = BitConverter.GetBytes(interfaceIndex);
            if (BitConverter.IsLittleEndian != header.GetSource().IsLittleEndian) Array.Reverse(interfaceIndexBytes);
            Array.Copy(interfaceIndexBytes, 0, data, 8, 4);
            if (header.GetSource().IsLittleEndian != littleEndian)
                //Drehen der Bytes in jedem 4-Byte-Wort
                for (int i = 0; i < 28; i += 4) Array.Reverse(data, i, 4);

            return data;
        }

        // The remaining cases mix formats. A new header is therefore built in host order from the
        // record's timestamp and lengths, and it is swapped afterwards when the host and target
        // orders differ.
        uint lengthInFile;
        uint lengthInCapFile;

        if (!pcapNg)
        {
            byte[] data = new byte[16];
            var timestamp = header.GetTimestamp().Subtract(GeneralUtils.UnixEpoch);
            var ticks = timestamp.Ticks;
            // Ticks are 100 ns units. For example, 12,345,678,900 ticks after the epoch give 1,234
            // seconds and 5,678,900 / 10 = 567,890 microseconds.
            var timestampSec = (uint)(ticks / 10000000);
            var timestampMicroSec = (uint)(ticks % 10000000 / 10);
            // The stored length is the number of payload bytes actually held; the original length
            // comes from the header.
            lengthInFile = (uint)payload.Length;

            Array.Copy(BitConverter.GetBytes(timestampSec), 0, data, 0, 4);
            Array.Copy(BitConverter.GetBytes(timestampMicroSec), 0, data, 4, 4);
            Array.Copy(BitConverter.GetBytes(lengthInFile), 0, data, 8, 4);
            Array.Copy(BitConverter.GetBytes(header.GetOriginalLength()), 0, data, 12, 4);

            //Anpassung Bytereihenfolge
            if (BitConverter.IsLittleEndian != littleEndian)
                for (int i = 0; i < 16; i += 4) Array.Reverse(data, i, 4);

            return data;
        }

        {
            byte[] data = new byte[28];
            // Block type 6 is written first. With a 61-byte payload the length below is 64 + 28 +
            // 4 = 96 bytes.
            const int signature = 6;
            // The block length counts the 28-byte header, the payload padded to 4 bytes and the
            // 4-byte trailing length.
            lengthInFile = (uint)((payload.Length + 3) / 4 * 4 + 28 + 4);
            // The timestamp is written as microseconds since the Unix epoch, split into high and
            // low words, whatever resolution the source interface had.
            PcapNgFile.PacketBlock.ToTimestampParts(header.GetTimestamp(), out uint timestampSec, out uint timestampMicroSec);
            lengthInCapFile = (uint)payload.Length;

            Array.Copy(BitConverter.GetBytes(signature), 0, data, 0, 4);
            Array.Copy(BitConverter.GetBytes(lengthInFile), 0, data, 4, 4);
            Array.Copy(BitConverter.GetBytes(interfaceIndex), 0, data, 8, 4);
            Array.Copy(BitConverter.GetBytes(timestampSec), 0, data, 12, 4);
            Array.Copy(BitConverter.GetBytes(timestampMicroSec), 0, data, 16, 4);
            Array.Copy(BitConverter.GetBytes(lengthInCapFile), 0, data, 20, 4);
            Array.Copy(BitConverter.GetBytes(header.GetOriginalLength()), 0, data, 24, 4);

            //Anpassung Bytereihenfolge
            if (BitConverter.IsLittleEndian != littleEndian)
                for (int i = 0; i < 28; i += 4) Array.Reverse(data, i, 4);

            return data;
        }
    }
}
