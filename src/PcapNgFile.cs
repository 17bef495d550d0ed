/*
 * Reads pcapng captures. The constructor walks the blocks from the start of the file, records each
 * section header with its byte order together with the interface descriptions that follow, and
 * stops at the first packet block, whose position becomes the data offset. Frames are then read
 * from a stream position by ReadBlock. On the way it consumes name-resolution, interface and
 * section blocks, so the section list, the interface lists and the resolved addresses grow as the
 * file is read. ReadFrameOffset resynchronizes on a position by scanning for a consistent packet
 * block, and the nested classes parse the individual block kinds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using PacketParser.Utils;
using SharedUtils.Pcap;

/// <summary>
/// PCAPNG Dateiformat
/// </summary>
internal sealed partial class PcapNgFile : CaptureFile
{
    /// <summary>
    /// Filled from name-resolution blocks as ReadBlock passes them. Entries are appended here and
    /// never deduplicated.
    /// </summary>
    private readonly List<KeyValuePair<IPAddress, string>> resolvedAddresses;
    /// <summary>
    /// Sections in file order, with the first one at offset 0; FindSectionAt relies on this order.
    /// </summary>
    private List<Section> sections;
    /// <summary>
    /// The offset of the first packet block's type field. It stays 0 when the constructor finds no
    /// packet block.
    /// </summary>
    private readonly int dataStart;

    internal PcapNgFile(string filename, int fileNumber = 0) : base(filename, fileNumber)
    {
        sections = new List<Section>();
        resolvedAddresses = new List<KeyValuePair<IPAddress, string>>();

        // The stream is needed only while the leading blocks are scanned. It is disposed in the
        // finally block, also on the early return.
        var fs = new FileStream(GetFile().FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
        try
        {
            // The first block must carry the section-header type; anything else raises an
            // InvalidDataException.
            var blockType = ReadUInt32(fs, false);
            if (blockType != 168627466u)
                throw new InvalidDataException(StringTable.Get(-1748557144));

            var header = new SectionHeader(fs, blockType);

            // The first section starts at offset 0, in the byte order of the header just read.
            var workingSection = new Section();
            workingSection.SetLittleEndian(header.IsLittleEndian());
            workingSection.SetOffset(0);
            workingSection.SetOwner(this);
            sections.Add(workingSection);

            while (true)
            {
                try
                {
                    // An IndexOutOfRangeException while reading the next block type is treated as
                    // the end of the file, which leaves dataStart at 0.
                    blockType = ReadUInt32(fs, workingSection.IsLittleEndian());
                }
                catch (IndexOutOfRangeException)
                {
                    //EOF -> exit
                    break;
                }

                switch (blockType)
                {
                    case 0x00000006:
                    case 0x00000002:
                    case 0x00000003:
                        // The block type has already been read, so the packet block starts 4 bytes
                        // earlier.
                        dataStart = (int)fs.Position - 4;
                        return;

                    //alle anderen Blöcke
                    default:
                        // Every non-packet block goes through ReadRecord, which may switch
                        // workingSection to a new section.
                        ReadRecord(blockType, fs, ref workingSection);
                        break;
                }
            }
        }
        finally
        {
            fs.Dispose();
        }
    }

    #region file conversions

    /// <summary>
    /// konvertiert eine gegebene Datei in eine PCAPNG-Datei
    /// </summary>
    /// <param name="sourceFilename">Quelldatei</param>
    /// <param name="targetFilename">Zieldatei</param>
    public static void ConvertEtlToPcap(string sourceFilename, ref string targetFilename)
    {
        using (var etlParser = new EtlParser(sourceFilename))
        {
            var dataLinkTypes = etlParser.DataLinkTypes;

            // The writer is given the host byte order and the parser's full list of data-link
            // types.
            using (var writer = new PcapFileWriter(ref targetFilename, FileMode.Create, 4096, BitConverter.IsLittleEndian, dataLinkTypes))
            {
                PcapFrame pcapFrame;
                while ((pcapFrame = etlParser.ReadPcapPacketBlocking()) != null)
                {
                    var timestamp = pcapFrame.Timestamp;
                    var timespan = timestamp.Subtract(GeneralUtils.UnixEpoch);
                    // Ticks / 10 is microseconds since the Unix epoch. The interface number
                    // written is the position of the frame's data-link type in the parser's list.
                    var ticks = timespan.Ticks / 10;

                    //It is pretty nasty to return a Zero/Bad-IfNum here but at least this would
                    //at least only impact if we convert from ETL (due to missing ifnr)
                    writer.WriteFrame((uint)dataLinkTypes.IndexOf(pcapFrame.DataLinkType), ticks, pcapFrame.Data, BitConverter.IsLittleEndian);
                }
            }
        }
    }

    #endregion
    #region CaptureFile Members

    public List<KeyValuePair<IPAddress, string>> GetResolvedAddresses()
    {
        return resolvedAddresses;
    }

    private static uint ReadUInt32(FileStream fs, bool byteOrder)
    {
        // Reads four bytes at the current stream position and passes byteOrder straight to
        // ByteConverter as its byte-order flag.
        return ByteConverter.ToUInt32(ReadBytes(fs, 4), 0, 4, byteOrder);
    }

    public IEnumerable<ICaptureInterface> Interfaces
    {
        // Each access creates a new enumerator over the interface entries of all sections.
        get { return new InterfaceEnumerator(-2) { owner = this }; }
    }

    public int DataStart
    {
        get { return dataStart; }
    }

    public override bool IsPcapNg
    {
        get { return true; }
    }

    public override IEnumerable<ICaptureInterface> GetInterfaces() => Interfaces;

    public override int GetDataOffset() => dataStart;

    /// <summary>
    /// Finds the next packet block at or after position: its type in the section's byte order, a
    /// block length that fits the file and the same length repeated at the block end. Returns -1
    /// when the file ends first.
    /// </summary>
    protected override long ReadFrameOffset(FileStream fs, long position)
    {
        // The byte order comes from the section that contains the start position, even if the scan
        // runs on into a later section.
        bool littleEndian = FindSectionAt(position).IsLittleEndian();
        byte[] marker = PacketBlock.GetTypeMarker(littleEndian);
        // 32 bytes is the smallest block accepted, so the scan stops when fewer bytes remain.
        for (; position + 32 <= fs.Length; position++)
        {
            fs.Position = position;
            byte[] head = ReadBytes(fs, 8);
            // A candidate needs the packet type marker and a length of at least 32 that is a
            // multiple of 4. The block must also end inside the file.
            uint length = ByteConverter.ToUInt32(head, 4, 4, littleEndian);
            if (head[0] != marker[0] || head[1] != marker[1] || head[2] != marker[2] || head[3] != marker[3]
                || length < 32u || length % 4 != 0 || position + length > fs.Length)
                continue;
            // The length must be repeated in the last word of the block. For example, a candidate
            // at position 1,000 with length 96 needs the value 96 at position 1,092.
            fs.Position = position + length - 4;
            if (ReadUInt32(fs, littleEndian) == length)
            {
                // On success the stream is left at the block start, ready for ReadFrame.
                fs.Position = position;
                return position;
            }
        }
        return -1;
    }

    /// <summary>
    /// Sections are in file order, so the last one starting at or before curPos is the section that
    /// contains that position.
    /// </summary>
    private Section FindSectionAt(long curPos)
    {
        // Because the first section sits at offset 0, any non-negative position finds a section;
        // retval stays null only for a negative position.
        Section retval = null;
        foreach (var section in sections)
            if (section.GetOffset() <= curPos)
                retval = section;
        return retval;
    }

    /// <summary>
    /// Reads a optional/unknown header and writes the result to the output
    /// </summary>
    /// <param name="blockType">block type code</param>
    /// <param name="fs">the file stream to operate on</param>
    /// <param name="workingSection">the current section</param>
    private void ReadRecord(uint blockType, FileStream fs, ref Section workingSection)
    {
        switch (blockType)
        {
            // Interface descriptions compare equal by section and by block start, length, type,
            // link type and snap length. Reading the same block again therefore adds no duplicate,
            // and interface indices stay stable.
            case 1:
                {
                    //Interface Definition -> read new
                    InterfaceBlock block = new InterfaceBlock(fs, blockType, workingSection.IsLittleEndian());
                    InterfaceDescription idb = new InterfaceDescription(workingSection, block);
                    if (!workingSection.GetEntries().Contains(idb))
                        workingSection.GetEntries().Add(idb);
                    break;
                }

            case 168627466u:
                {
                    //SHB -> read new
                    long offset = fs.Position - 4 /* Blocktyp schon ausgelesen*/;
                    // The new section's byte order comes from its own header, so blocks after it
                    // may switch byte order.
                    SectionHeader block = new SectionHeader(fs, blockType);
                    var newSection = new Section();
                    newSection.SetLittleEndian(block.IsLittleEndian());
                    newSection.SetOffset(offset);
                    newSection.SetOwner(this);
                    // Equality uses the owner and offset, so a section already recorded is not
                    // added twice; the recorded one becomes the working section again.
                    if (!sections.Contains(newSection))
                    {
                        sections.Add(newSection);
                        workingSection = newSection;
                    }
                    else
                        workingSection = sections[sections.IndexOf(newSection)];

                    break;
                }

            case 0x00000006:
            case 0x00000002:
            case 0x00000003:
                // The caller must handle packet blocks before ReadRecord is reached; here they
                // raise an ArgumentException.
                throw new ArgumentException(StringTable.Get(-1748557163));

            // Constructing a BlockBase reads past an unknown block's body and trailing length and
            // discards them.
            default:
                //unknown block
                new BlockBase(fs, blockType, workingSection.IsLittleEndian());
                break;
        }
    }

    protected override CaptureRecord ReadFrame(FileStream fs, int frameNumber)
    {
        // The section is chosen from the stream position, so frames after a later section header
        // use that section's byte order and interfaces.
        var currentSection = FindSectionAt(fs.Position);
        return ReadBlock(fs, frameNumber, ref currentSection, out var epb);
    }

    protected CaptureRecord ReadBlock(FileStream fs, int frameNumber, ref Section workingSection, out PacketBlock epb)
    {
        // The stream must be positioned at a block type field, which is decoded in the section's
        // byte order.
        var blockType = ReadUInt32(fs, workingSection.IsLittleEndian());
        // Name-resolution and structural blocks ahead of the next packet block (enhanced, obsolete
        // or simple) are handled on the way, so section changes update workingSection before
        // the packet block is read.
        while (blockType != 0x00000006 && blockType != 0x00000002 && blockType != 0x00000003)
        {
            if (blockType == 0x00000004)
            {
                //Name Resolution
                var block = new NameBlock(fs, blockType, workingSection);
                // Each name block adds one address and name pair to the file-wide list.
                GetResolvedAddresses().Add(new KeyValuePair<IPAddress, string>(block.GetAddress(), block.GetName()));
            }
            else
            {
                ReadRecord(blockType, fs, ref workingSection);
            }

            blockType = ReadUInt32(fs, workingSection.IsLittleEndian());
        }

        epb = new PacketBlock(fs, blockType, workingSection);
        // Casting to int turns indexes of 2^31 and above negative, so they fail the same check as
        // indexes beyond the section's interface count.
        if ((int)epb.GetInterfaceIndex() < 0 || (int)epb.GetInterfaceIndex() >= workingSection.GetEntries().Count)
            throw new ProcessingException(StringTable.Get(-1748557065) + epb.GetInterfaceIndex() + StringTable.Get(-1748557754) +
                              workingSection.GetEntries().Count + StringTable.Get(-1748538791));

        // The record's offset is the start of the packet block. Its interface is looked up in the
        // section that was current when the block was read.
        var meta = new RecordHeader(workingSection.GetEntries()[(int)epb.GetInterfaceIndex()], epb.GetBlockStart(), frameNumber, epb.GetTimestamp(), epb.GetCapturedLength(), epb.GetOriginalLength());
        // Building the CaptureRecord also updates this file's start and end times.
        return new CaptureRecord(this, meta, epb.GetPacketData(), epb.GetRawHeader());
    }

    public override RecordHeader ReadFirstHeader()
    {
        // The file is opened with FileShare.ReadWrite, so other handles may keep it open for
        // writing while the first header is read.
        using (var fs = new FileStream(
                                       path: GetFile().FullName,
                                       mode: FileMode.Open,
                                       access: FileAccess.Read,
                                       share: FileShare.ReadWrite))
        {
            // Reading starts at the first packet block using the first section, because
            // FindSectionAt is not used here.
            fs.Position = dataStart;
            var workingSection = sections[0];

            // An IndexOutOfRangeException means the stream ran out before any packet block, so the
            // file has no frames and null is returned.
            try
            {
                // The first packet block is frame number 1.
                return ReadBlock(fs, 1, ref workingSection, out _).GetHeader();
            }
            catch (IndexOutOfRangeException)
            {
                //nichts zu tun. -> Ende
                return null;
            }
            catch (ProcessingException iex)
            {
                // Processing errors are rethrown as a new ProcessingException, with the file name
                // appended to the message.
                throw new ProcessingException(iex.Message + StringTable.Get(-1748557251) + GetFile().Name);
            }
        }
    }

    #endregion


    #region Factory-Methoden

    private static IEnumerable<Tuple<ushort, byte[]>> EnumerateOptions(BlockBase packetBlock, int iType, bool byteOrder)
    {
        // Nothing is read until the result is enumerated; iType is the body offset where the
        // options start.
        return new OptionReader(-2) { block = packetBlock, start = iType, littleEndian = byteOrder };
    }

    #endregion

    internal sealed class SectionHeader : BlockBase
    {
        private uint magic;
        private ushort majorVersion;
        private ushort minorVersion;
        private long fileTime;

        /// <summary>
        /// Reads the block that follows its type field. The length word is decoded in both byte
        /// orders up front, because the byte order is known only after the magic value has been
        /// compared in both orders. The length decoded with the matching flag is kept.
        /// </summary>
        internal SectionHeader(FileStream fs, uint type)
        {
            blockType = type;
            byte[] buffer = ReadBytes(fs, 4);
            uint lengthLittle = ByteConverter.ToUInt32(buffer, 0, 4, false);
            uint lengthBig = ByteConverter.ToUInt32(buffer, 0, 4, true);
            buffer = ReadBytes(fs, 4);
            magic = ByteConverter.ToUInt32(buffer, 0, 4, false);
            if (magic == 439041101u)
            {
                littleEndian = false;
                length = lengthLittle;
            }
            else if (ByteConverter.ToUInt32(buffer, 0, 4, true) == 439041101u)
            {
                littleEndian = true;
                length = lengthBig;
            }
            else
            {
                throw new Exception(StringTable.Get(-1748557052) + magic);
            }

            // Lengths below 28 or above 134,348,832 bytes are rejected with an exception.
            if (length < 28u || length > 134348832u)
                throw new Exception(StringTable.Get(-1748556948) + length + StringTable.Get(-1748557146));

            // The body excludes the type, length and trailing length words, 12 bytes in all. Its
            // first 4 bytes are the magic value already read, so only the rest comes from the
            // stream. A 28-byte block gives a 16-byte body.
            body = new byte[(int)length - 12];
            Array.Copy(buffer, body, 4);
            ReadFully(fs, body, 4, body.Length - 4);
            // The trailing length is read only to move past the block; it is not compared.
            buffer = ReadBytes(fs, 4);
            // The version numbers sit at body offsets 4 and 6 and a 64-bit value at offset 8, all
            // in the detected byte order.
            majorVersion = ByteConverter.ToUInt16(GetBody(), 4, littleEndian);
            minorVersion = ByteConverter.ToUInt16(GetBody(), 6, littleEndian);
            fileTime = (long)ByteConverter.ToUInt64(GetBody(), 8, littleEndian);
        }

        internal long GetFileTime()
        {
            return fileTime;
        }

        /// <summary>
        /// The flag passed to ByteConverter as its reverse (little-endian) order.
        /// </summary>
        internal bool IsLittleEndian() => littleEndian;
    }

    /// <summary>
    /// Binds one interface block to the section it appeared in. Byte order, owning file and offset
    /// all come from that section, and equality and ordering compare the section first and the
    /// block second.
    /// </summary>
    internal sealed class InterfaceDescription : ICaptureInterface, IEquatable<InterfaceDescription>, IComparable<InterfaceDescription>
    {
        private Section section;
        private InterfaceBlock descriptor;
        private PcapFrame.DataLinkTypeEnum linkType;
        private IList<string> comments;

        internal InterfaceDescription(Section section, InterfaceBlock descriptor)
        {
            this.section = section;
            this.descriptor = descriptor;
            Comments = new List<string>();
            LinkType = (PcapFrame.DataLinkTypeEnum)descriptor.GetLinkType();
        }

        public PcapFrame.DataLinkTypeEnum LinkType
        {
            get { return linkType; }
            set { linkType = value; }
        }

        public IList<string> Comments
        {
            get { return comments; }
            set { comments = value; }
        }

        public long SectionOffset
        {
            get { return section.GetOffset(); }
        }

        public bool IsLittleEndian
        {
            get { return section.IsLittleEndian(); }
        }

        public CaptureFile File
        {
            get { return section.GetOwner(); }
        }

        /// <summary>
        /// Offset is the section's offset, not the start of the interface block itself.
        /// </summary>
        public long Offset => SectionOffset;

        public PcapFrame.DataLinkTypeEnum GetDataLinkType() => LinkType;

        public byte GetTimestampResolution()
        {
            return descriptor.GetTimestampResolution();
        }

        public bool Equals(InterfaceDescription other)
        {
            return section.Equals(other.section) && descriptor.Equals(other.descriptor);
        }

        public int CompareTo(InterfaceDescription other)
        {
            // Interfaces of different sections are ordered by section, and within one section by
            // the start of the interface block.
            if (!section.Equals(other.section))
                return section.CompareTo(other.section);
            return descriptor.GetBlockStart().CompareTo(other.descriptor.GetBlockStart());
        }
    }

    internal partial class BlockBase : IEquatable<BlockBase>
    {
        protected uint blockType;
        protected uint length;
        protected byte[] body;
        /// <summary>
        /// The stream position of the block's type field.
        /// </summary>
        protected long blockStart;
        protected bool littleEndian;

        internal BlockBase()
        {
        }

        /// <summary>
        /// Expects the block type to have been read already, so blockStart is 4 bytes before the
        /// current position.
        /// </summary>
        internal BlockBase(FileStream fs, uint type, bool byteOrder)
        {
            littleEndian = byteOrder;
            blockStart = fs.Position - 4;
            blockType = type;
            byte[] buffer = ReadBytes(fs, 4);
            length = ByteConverter.ToUInt32(buffer, 0, 4, byteOrder);
            // Lengths below the 12 bytes of type, length and trailing length, or above
            // 134,348,832, throw an exception.
            if (length < 12u || length > 134348832u)
                throw new Exception(StringTable.Get(-1748556948) + length + StringTable.Get(-1748557146));
            // The body is everything between the length word and the trailing length; for a
            // 32-byte block it is 20 bytes.
            body = ReadBytes(fs, (int)length - 12);
            buffer = ReadBytes(fs, 4);
        }

        public bool Equals(BlockBase other)
        {
            // Two blocks are equal when their start, length and type match; the body is not
            // compared.
            return blockStart == other.blockStart && length == other.length && blockType == other.blockType;
        }

        internal byte[] GetBody() => body;

        internal long GetBlockStart() => blockStart;
    }

    internal sealed partial class InterfaceBlock : BlockBase, IEquatable<InterfaceBlock>
    {
        private ushort linkType;
        private uint snapLength;
        private byte timestampResolution;

        internal InterfaceBlock(FileStream fs, uint type, bool byteOrder) : base(fs, type, byteOrder)
        {
            // The link type is the first 16-bit field and the snap length is the 32-bit word at
            // body offset 4. Options start at offset 8.
            linkType = ByteConverter.ToUInt16(GetBody(), 0, byteOrder);
            snapLength = ByteConverter.ToUInt32(GetBody(), 4, 4, byteOrder);
            // Without option 9 the resolution stays 6, which ToDateTime reads as microseconds. A
            // later option 9 overrides an earlier one.
            timestampResolution = 6;
            foreach (var option in EnumerateOptions(this, 8, byteOrder))
            {
                if (option.Item1 == 9)
                    timestampResolution = option.Item2[0];
            }
        }

        public bool Equals(InterfaceBlock other)
        {
            // Equality adds the link type and the snap length to the base block comparison.
            return base.Equals(other) && linkType == other.linkType && snapLength == other.snapLength;
        }

        internal ushort GetLinkType() => linkType;

        internal byte GetTimestampResolution() => timestampResolution;
    }

    internal sealed partial class PacketBlock : BlockBase
    {
        private uint interfaceIndex;
        /// <summary>
        /// seconds and microseconds hold the raw high and low timestamp words, not a split time;
        /// ToDateTime combines them.
        /// </summary>
        private uint seconds;
        private uint microseconds;
        private uint capturedLength;
        private uint originalLength;
        private byte[] extraBytes;
        private byte[] packetData;
        private DateTime timestamp;

        internal PacketBlock(FileStream fs, uint type, Section group) : base(fs, type, group.IsLittleEndian())
        {
            // An obsolete packet block (2) has a 2-byte interface index before a 2-byte drops
            // count; a simple packet block (3) holds only the original length before its data, for
            // interface 0 and without a timestamp.
            int dataOffset = type == 3 ? 4 : 20;
            // For type 3 the interface index and both timestamp words stay 0, so the timestamp
            // becomes the Unix epoch.
            if (type == 3)
                capturedLength = originalLength = ByteConverter.ToUInt32(GetBody(), 0, 4, littleEndian);
            else
            {
                // Offsets of the fixed part: interface at 0, timestamp high at 4 and low at 8,
                // captured length at 12, original length at 16, and data from 20.
                interfaceIndex = type == 2 ? ByteConverter.ToUInt16(GetBody(), 0, littleEndian) : ByteConverter.ToUInt32(GetBody(), 0, 4, littleEndian);
                seconds = ByteConverter.ToUInt32(GetBody(), 4, 4, littleEndian);
                microseconds = ByteConverter.ToUInt32(GetBody(), 8, 4, littleEndian);
                capturedLength = ByteConverter.ToUInt32(GetBody(), 12, 4, littleEndian);
                originalLength = ByteConverter.ToUInt32(GetBody(), 16, 4, littleEndian);
            }

            // The captured length is cut down to the bytes the body actually holds after its
            // fixed part.
            if (capturedLength > body.Length - dataOffset)
                capturedLength = (uint)(body.Length - dataOffset);

            // With the clamp above, a 100-byte body keeps at most 80 data bytes for types 2 and 6.
            // Any captured length over 100,000 then raises an ErrorCodeException at the block
            // start.
            if (capturedLength > 100000u)
            {
                var error = new ErrorCodeException(blockStart, StringTable.Get(-1748557769));
                error.SetDetail(fs.Name);
                throw error;
            }

            // Each packet's timestamp resolution comes from its interface, so the index has to be
            // checked before it is read below.
            if (interfaceIndex >= group.GetEntries().Count)
            {
                var error = new ErrorCodeException(blockStart, StringTable.Get(-1748557713) + interfaceIndex + StringTable.Get(-1748557754) + group.GetEntries().Count);
                error.SetDetail(fs.Name);
                throw error;
            }

            // Only the captured bytes are copied; any padding after them in the body is left out.
            packetData = new byte[(int)capturedLength];
            Array.Copy(GetBody(), dataOffset, packetData, 0, packetData.Length);

            byte resolution = group.GetEntries()[(int)interfaceIndex].GetTimestampResolution();
            timestamp = ToDateTime(seconds, microseconds, resolution);
        }

        /// <summary>
        /// The packet type marker 6 as it appears on disk in each byte order, used both by the scan
        /// and by GetRawHeader.
        /// </summary>
        private static readonly byte[] TypeMarkerLe = new byte[] { 6, 0, 0, 0 };
        private static readonly byte[] TypeMarkerBe = new byte[] { 0, 0, 0, 6 };

        internal static byte[] GetTypeMarker(bool littleEndian) => littleEndian ? TypeMarkerLe : TypeMarkerBe;

        internal uint GetInterfaceIndex() => interfaceIndex;

        internal DateTime GetTimestamp() => timestamp;

        internal uint GetCapturedLength() => capturedLength;

        internal uint GetOriginalLength() => originalLength;

        internal byte[] GetPacketData() => packetData;

        /// <summary>
        /// The block's 28-byte header as an enhanced packet block in the block's byte order: type,
        /// length, interface, timestamp words and the two lengths.
        /// </summary>
        internal byte[] GetRawHeader()
        {
            byte[] raw = new byte[28];
            // The type marker is always 6 and the interface index is written as a full word, so
            // obsolete and simple packet blocks come out as enhanced ones.
            GetTypeMarker(littleEndian).CopyTo(raw, 0);
            uint[] words = { length, interfaceIndex, seconds, microseconds, capturedLength, originalLength };
            for (int i = 0; i < words.Length; i++)
            {
                byte[] wordBytes = BitConverter.GetBytes(words[i]);
                // BitConverter yields host order, so each word is reversed when the block's byte
                // order differs.
                if (BitConverter.IsLittleEndian != littleEndian) Array.Reverse(wordBytes);
                wordBytes.CopyTo(raw, 4 + 4 * i);
            }
            return raw;
        }

        /// <summary>
        /// The two words are the high and low halves of one 64-bit count of time units since the
        /// Unix epoch. The unit is 10^-resolution s, or 2^-(resolution &amp; 0x7F) s when the top
        /// bit is set (if_tsresol).
        /// </summary>
        internal static DateTime ToDateTime(uint high, uint low, byte resolution)
        {
            // Resolution 6 gives 1,000,000 units per second, so high 0 and low 1,500,000 is 1.5 s,
            // or 15,000,000 ticks after the epoch. Resolution 0x83 gives 8 units per second.
            decimal unitsPerSecond = (decimal)Math.Pow((resolution & 0x80) != 0 ? 2 : 10, resolution & 0x7F);
            // The combined count is divided as a decimal, then scaled to ticks and truncated to
            // long.
            return GeneralUtils.UnixEpoch.AddTicks((long)(((ulong)high << 32 | low) / unitsPerSecond * TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// Splits the microseconds since the Unix epoch (the default resolution) into the high
        /// and low words.
        /// </summary>
        internal static void ToTimestampParts(DateTime timestamp, out uint high, out uint low)
        {
            // Ticks / 10 is microseconds. For example, 2^32 + 5 microseconds after the epoch give
            // high 1 and low 5.
            ulong count = (ulong)(timestamp.Subtract(GeneralUtils.UnixEpoch).Ticks / 10);
            high = (uint)(count >> 32);
            low = (uint)count;
        }
    }

    internal sealed partial class NameBlock : BlockBase
    {
        private readonly IPAddress address;
        private readonly string name;

        /// <summary>
        /// Walks the records in the body. Each record has a 16-bit type and a 16-bit length and a
        /// value padded to 4 bytes, and type 0 ends the walk. Type 1 carries 4 address bytes and
        /// type 2 carries 16, each followed by a null-terminated name. Every matching record
        /// overwrites address and name, so only the last one is kept.
        /// </summary>
        internal NameBlock(FileStream fs, uint type, Section group) : base(fs, type, group.IsLittleEndian())
        {
            ushort recordType = ByteConverter.ToUInt16(GetBody(), 0, group.IsLittleEndian());
            ushort recordLength = ByteConverter.ToUInt16(GetBody(), 2, group.IsLittleEndian());
            int position = 4;

            while (recordType > 0)
            {
                if (recordType == 1)
                {
                    byte[] ipv4 = new byte[4];
                    Array.Copy(GetBody(), position, ipv4, 0, 4);
                    int namePosition = position + 4;
                    address = new IPAddress(ipv4);
                    // The name is read from just after the address, with at most recordLength - 4
                    // bytes.
                    name = ByteConverter.ReadNullTerminatedString(GetBody(), ref namePosition, false, false, recordLength - 4);
                }
                else if (recordType == 2)
                {
                    byte[] ipv6 = new byte[16];
                    Array.Copy(GetBody(), position, ipv6, 0, 16);
                    int namePosition = position + 16;
                    address = new IPAddress(ipv6);
                    name = ByteConverter.ReadNullTerminatedString(GetBody(), ref namePosition, false, false, recordLength - 4);
                }

                // position points at the value, so the next record header follows after the value
                // length plus padding. At position 4 with length 13 it moves to 17, which is
                // padded to 20.
                position += recordLength;
                position += (4 - position % 4) % 4;
                recordType = ByteConverter.ToUInt16(GetBody(), position, littleEndian);
                position += 2;
                recordLength = ByteConverter.ToUInt16(GetBody(), position, littleEndian);
                position += 2;
            }
        }

        internal IPAddress GetAddress() => address;

        internal string GetName() => name;
    }

    internal sealed partial class Section : IEquatable<Section>, IComparable<Section>
    {
        /// <summary>
        /// Interface descriptions in the order their blocks were read; a packet block's interface
        /// index selects from this list.
        /// </summary>
        private List<InterfaceDescription> entries;
        private bool littleEndian;
        private long offset;
        private CaptureFile owner;

        internal Section()
        {
            entries = new List<InterfaceDescription>();
        }

        internal bool IsLittleEndian() => littleEndian;

        internal void SetLittleEndian(bool value) => littleEndian = value;

        internal long GetOffset() => offset;

        internal void SetOffset(long value) => offset = value;

        internal CaptureFile GetOwner() => owner;

        internal void SetOwner(CaptureFile value) => owner = value;

        internal List<InterfaceDescription> GetEntries() => entries;

        public bool Equals(Section other)
        {
            // Equality uses only the owner and the offset; byte order and entries are ignored.
            return GetOwner().Equals(other.GetOwner()) && GetOffset() == other.GetOffset();
        }

        public int CompareTo(Section other)
        {
            // Sections of different files are ordered by the files' full names, and then by offset
            // within one file.
            if (!GetOwner().Equals(other.GetOwner()))
                return GetOwner().GetFile().FullName.CompareTo(other.GetOwner().GetFile().FullName);
            return GetOffset().CompareTo(other.GetOffset());
        }
    }

    private sealed partial class OptionReader : IEnumerable<Tuple<ushort, byte[]>>, IEnumerable, IEnumerator<Tuple<ushort, byte[]>>, IDisposable, IEnumerator
    {
        [DebuggerHidden]
        public OptionReader(
            int state)
        {
            this.state = state;
            this.initialThreadId = Environment.CurrentManagedThreadId;
        }

        // block, start and littleEndian are set by the caller; each enumeration copies start and
        // littleEndian to position and reverseByteOrder.
        public BlockBase block;
        public int start;
        public bool littleEndian;
        private int state, initialThreadId, position, optionLength;
        private bool reverseByteOrder;
        private Tuple<ushort, byte[]> current;

        Tuple<ushort, byte[]> IEnumerator<Tuple<ushort, byte[]>>.Current => current;
        object IEnumerator.Current => current;
        void IEnumerator.Reset() => throw new NotSupportedException();
        void IDisposable.Dispose() { }

        IEnumerator<Tuple<ushort, byte[]>> IEnumerable<Tuple<ushort, byte[]>>.GetEnumerator()
        {
            // The first GetEnumerator call on the creating thread reuses this instance, and any
            // other call gets a new reader for the same block. Both take their position and byte
            // order from this instance's start and littleEndian.
            OptionReader reader = state == -2 && initialThreadId == Environment.CurrentManagedThreadId ? this : new OptionReader(0) { block = block };
            reader.state = 0;
            reader.position = start;
            reader.reverseByteOrder = littleEndian;
            return reader;
        }

        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<Tuple<ushort, byte[]>>)this).GetEnumerator();

        bool IEnumerator.MoveNext()
        {
            switch (this.state)
            {
                case 0:
                    this.state = -1;
                    break;

                case 1:
                {
                    this.state = -1;
                    // Advances past the option just returned: its 4-byte header plus the value
                    // padded to 4 bytes. A 5-byte value moves the position by 12.
                    int padding = (4 - this.optionLength % 4) % 4;
                    this.position += 4 + this.optionLength + padding;
                    break;
                }

                default:
                    return false;
            }
            // Reads option headers until the body ends. An option with code 0 is skipped like
            // padding, and scanning goes on rather than stopping.
            while (this.position < this.block.GetBody().Length)
            {
                ushort code = ByteConverter.ToUInt16(this.block.GetBody(), this.position, this.reverseByteOrder);
                this.optionLength = ByteConverter.ToUInt16(this.block.GetBody(), this.position + 2, this.reverseByteOrder);
                if (code != 0)
                {
                    // The value is returned as a new array holding the optionLength bytes that
                    // follow the option header.
                    byte[] value = new byte[(int)this.optionLength];
                    Array.Copy(this.block.GetBody(), this.position + 4, value, 0, value.Length);
                    this.current = new Tuple<ushort, byte[]>(code, value);
                    this.state = 1;
                    return true;
                }
                int skip = (4 - this.optionLength % 4) % 4;
                this.position += 4 + this.optionLength + skip;
            }
            return false;
        }
    }

    private sealed partial class InterfaceEnumerator : IEnumerable<ICaptureInterface>, IEnumerable, IEnumerator<ICaptureInterface>, IDisposable, IEnumerator
    {
        [DebuggerHidden]
        public InterfaceEnumerator(
            int state)
        {
            this.state = state;
            this.initialThreadId = Environment.CurrentManagedThreadId;
        }

        /// <summary>
        /// Set by the Interfaces property. The enumerator walks owner.sections and each section's
        /// entries in list order.
        /// </summary>
        public PcapNgFile owner;
        private int state, initialThreadId;
        private ICaptureInterface current;
        private List<Section>.Enumerator groupEnumerator;
        private List<InterfaceDescription>.Enumerator entryEnumerator;

        ICaptureInterface IEnumerator<ICaptureInterface>.Current => current;
        object IEnumerator.Current => current;
        void IEnumerator.Reset() => throw new NotSupportedException();

        // States: -3 inside a group, -4 and 1 inside its entries as well.
        private void DisposeEntryEnumerator()
        {
            state = -3;
            entryEnumerator.Dispose();
        }

        private void DisposeGroupEnumerator()
        {
            state = -1;
            groupEnumerator.Dispose();
        }

        /// <summary>
        /// Disposing while inside the entries closes the entry enumerator first. Because
        /// DisposeEntryEnumerator sets state -3, the section enumerator is then closed as well.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (state == -4 || state == 1) DisposeEntryEnumerator();
            if (state == -3) DisposeGroupEnumerator();
        }

        IEnumerator<ICaptureInterface> IEnumerable<ICaptureInterface>.GetEnumerator()
        {
            // The same reuse rule as in OptionReader: the first enumeration on the creating thread
            // uses this instance, and others get a copy bound to the same owner.
            InterfaceEnumerator enumerator = state == -2 && initialThreadId == Environment.CurrentManagedThreadId ? this : new InterfaceEnumerator(0) { owner = owner };
            enumerator.state = 0;
            return enumerator;
        }

        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<ICaptureInterface>)this).GetEnumerator();

        bool IEnumerator.MoveNext()
        {
            bool handled = false;
            try
            {
                PcapNgFile owner = this.owner;
                bool resumeEntries;
                switch (this.state)
                {
                    case 0:
                        this.state = -1;
                        // The section list is enumerated live. If ReadRecord adds a section during
                        // iteration, the List enumerator throws on its next MoveNext.
                        this.groupEnumerator = owner.sections.GetEnumerator();
                        this.state = -3;
                        resumeEntries = false;
                        break;

                    case 1:
                        this.state = -4;
                        // State 1 means an entry was returned. Resuming skips fetching a new
                        // section and continues in the current entry list.
                        resumeEntries = true;
                        break;

                    default:
                        handled = true;
                        return false;
                }
                while (resumeEntries || this.groupEnumerator.MoveNext())
                {
                    if (!resumeEntries)
                    {
                        PcapNgFile.Section group = this.groupEnumerator.Current;
                        this.entryEnumerator = group.GetEntries().GetEnumerator();
                        this.state = -4;
                    }
                    resumeEntries = false;
                    if (this.entryEnumerator.MoveNext())
                    {
                        PcapNgFile.InterfaceDescription entry = this.entryEnumerator.Current;
                        this.current = entry;
                        this.state = 1;
                        handled = true;
                        return true;
                    }
                    // The entry enumerator of an exhausted section is closed before moving to the
                    // next section.
                    this.DisposeEntryEnumerator();
                    this.entryEnumerator = default(List<PcapNgFile.InterfaceDescription>.Enumerator);
                }
                this.DisposeGroupEnumerator();
                this.groupEnumerator = default(List<PcapNgFile.Section>.Enumerator);
                handled = true;
                return false;
            }
            finally
            {
                // If anything threw before a result was set, both nested enumerators are disposed.
                if (!handled)
                {
                    ((IDisposable)this).Dispose();
                }
            }
        }
    }
}
