// Replaces part of the outside library SharedUtils that the program was built against: a small
// working replacement written from the program's calls. It writes classic pcap (one link type)
// and pcapng (one section, one interface per link type, enhanced packet blocks).
using System;
using System.Collections.Generic;
using System.IO;
using SharedUtils.Utils;

namespace SharedUtils.Pcap
{
    public interface IFrameWriter : IDisposable
    {
        bool OutputIsPcapNg { get; }

        /// <summary>
        /// Writes a record whose header the caller has already encoded in the given byte order:
        /// the 16-byte pcap record header, or the 28-byte fixed part of a pcapng enhanced packet
        /// block.
        /// </summary>
        void WriteFrame(byte[] recordHeader, byte[] data, bool littleEndian);
    }

    public sealed class PcapFileWriter : IFrameWriter
    {
        private const uint SnapLength = 262144;
        private readonly FileStream stream;

        public bool OutputIsPcapNg { get; }

        /// <summary>Classic pcap with a microsecond timestamp and a single link type.</summary>
        public PcapFileWriter(string path, PcapFrame.DataLinkTypeEnum linkType, FileMode mode, int bufferSize, bool littleEndian, FileAccess access, FileShare share)
        {
            stream = new FileStream(path, mode, access, share, bufferSize);
            Write(0xA1B2C3D4u, littleEndian);
            Write((ushort)2, littleEndian);
            Write((ushort)4, littleEndian);
            Write(0u, littleEndian); // thiszone
            Write(0u, littleEndian); // sigfigs
            Write(SnapLength, littleEndian);
            Write((uint)linkType, littleEndian);
        }

        /// <summary>
        /// pcapng: a section header, then one interface description per link type in the order
        /// given, so the interface index of a frame is the position of its link type there. The
        /// path is left as given.
        /// </summary>
        public PcapFileWriter(ref string path, FileMode mode, int bufferSize, bool littleEndian, IEnumerable<PcapFrame.DataLinkTypeEnum> linkTypes)
        {
            stream = new FileStream(path, mode, FileAccess.Write, FileShare.Read, bufferSize);
            OutputIsPcapNg = true;
            Write(0x0A0D0D0Au, littleEndian);
            Write(28u, littleEndian);
            Write(0x1A2B3C4Du, littleEndian);
            Write((ushort)1, littleEndian);
            Write((ushort)0, littleEndian);
            Write(ulong.MaxValue, littleEndian); // section length not given
            Write(28u, littleEndian);
            foreach (PcapFrame.DataLinkTypeEnum linkType in linkTypes)
            {
                Write(1u, littleEndian);
                Write(20u, littleEndian);
                Write((ushort)linkType, littleEndian);
                Write((ushort)0, littleEndian);
                Write(SnapLength, littleEndian);
                Write(20u, littleEndian);
            }
        }

        /// <summary>
        /// Writes one frame with a timestamp in microseconds since 1970. pcapng records the
        /// interface index; classic pcap has only one link type and ignores it.
        /// </summary>
        public void WriteFrame(uint interfaceIndex, long timestampMicroseconds, byte[] data, bool littleEndian)
        {
            if (OutputIsPcapNg)
            {
                byte[] header = new byte[28];
                Put(header, 0, 6u, littleEndian);
                Put(header, 8, interfaceIndex, littleEndian);
                Put(header, 12, (uint)((ulong)timestampMicroseconds >> 32), littleEndian);
                Put(header, 16, (uint)timestampMicroseconds, littleEndian);
                Put(header, 20, (uint)data.Length, littleEndian);
                Put(header, 24, (uint)data.Length, littleEndian);
                WriteFrame(header, data, littleEndian);
            }
            else
            {
                Write((uint)(timestampMicroseconds / 1000000), littleEndian);
                Write((uint)(timestampMicroseconds % 1000000), littleEndian);
                Write((uint)data.Length, littleEndian);
                Write((uint)data.Length, littleEndian);
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// For pcapng the block length in the header is set to the real length, the data is padded
        /// to 4 bytes and the trailing block length is appended.
        /// </summary>
        public void WriteFrame(byte[] recordHeader, byte[] data, bool littleEndian)
        {
            if (!OutputIsPcapNg)
            {
                stream.Write(recordHeader, 0, recordHeader.Length);
                stream.Write(data, 0, data.Length);
                return;
            }
            int padding = (4 - data.Length % 4) % 4;
            uint blockLength = (uint)(recordHeader.Length + data.Length + padding + 4);
            byte[] header = (byte[])recordHeader.Clone();
            Put(header, 4, blockLength, littleEndian);
            stream.Write(header, 0, header.Length);
            stream.Write(data, 0, data.Length);
            stream.Write(new byte[padding], 0, padding);
            Write(blockLength, littleEndian);
        }

        public void Dispose()
        {
            stream.Dispose();
        }

        private static void Put(byte[] buffer, int offset, uint value, bool littleEndian)
        {
            ByteOrder.Put(buffer, offset, value, 4, littleEndian);
        }

        private void Write(ulong value, bool littleEndian, int size = 8)
        {
            stream.Write(ByteOrder.GetBytes(value, size, littleEndian), 0, size);
        }

        private void Write(uint value, bool littleEndian) => Write(value, littleEndian, 4);

        private void Write(ushort value, bool littleEndian) => Write(value, littleEndian, 2);
    }
}
