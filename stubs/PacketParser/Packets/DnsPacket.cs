// Replaces part of the outside library PacketParser that the program was built against: a small
// working replacement written from the program's calls.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace PacketParser.Packets
{
    /// <summary>A DNS message: header flags and the answer records.</summary>
    public class DnsPacket : AbstractPacket
    {
        public DnsPacket(Frame parentFrame, int startIndex, int endIndex) : base(parentFrame, startIndex, endIndex)
        {
            Require(12);
            Flags = new HeaderFlags(UInt16(2));
            int questionCount = UInt16(4), answerCount = UInt16(6);
            int offset = 12;
            for (int i = 0; i < questionCount; i++)
            {
                ReadName(ref offset);
                Require(offset + 4);
                offset += 4;
            }
            List<ResourceRecord> answers = new List<ResourceRecord>();
            try
            {
                for (int i = 0; i < answerCount; i++) answers.Add(ReadRecord(ref offset));
            }
            catch (InvalidDataException)
            {
                // A truncated message keeps the answers read so far.
            }
            AnswerRecords = answers.ToArray();
        }

        public HeaderFlags Flags { get; }
        public ResourceRecord[] AnswerRecords { get; }

        private ResourceRecord ReadRecord(ref int offset)
        {
            ResourceRecord record = new ResourceRecord();
            record.DNS = ReadName(ref offset);
            Require(offset + 10);
            record.Type = UInt16(offset);
            int dataLength = UInt16(offset + 8);
            offset += 10;
            Require(offset + dataLength);
            if ((record.Type == 1 && dataLength == 4) || (record.Type == 28 && dataLength == 16))
                record.IP = new IPAddress(Bytes(offset, dataLength));
            else if (record.Type == 5)
            {
                int nameOffset = offset;
                record.PrimaryName = ReadName(ref nameOffset);
            }
            offset += dataLength;
            return record;
        }

        /// <summary>Reads a possibly compressed name at offset (relative to the message start).</summary>
        private string ReadName(ref int offset)
        {
            StringBuilder name = new StringBuilder();
            int position = offset, jumps = 0;
            while (true)
            {
                Require(position + 1);
                int length = Byte(position);
                if (length == 0)
                {
                    position++;
                    break;
                }
                if ((length & 0xC0) == 0xC0)
                {
                    Require(position + 2);
                    if (jumps == 0) offset = position + 2;
                    if (++jumps > 64) throw new InvalidDataException("DNS name pointer loop");
                    position = UInt16(position) & 0x3FFF;
                    continue;
                }
                Require(position + 1 + length);
                if (name.Length > 0) name.Append('.');
                name.Append(Encoding.ASCII.GetString(Bytes(position + 1, length)));
                position += 1 + length;
            }
            if (jumps == 0) offset = position;
            return name.ToString();
        }

        public class HeaderFlags
        {
            private readonly ushort raw;

            public HeaderFlags(ushort raw)
            {
                this.raw = raw;
            }

            public bool Response => (raw & 0x8000) != 0;

            /// <summary>RCODE: 0 no error, 2 server failure, 3 name error (NXDOMAIN), ...</summary>
            public byte ResultCode => (byte)(raw & 0x000F);
        }

        /// <summary>
        /// An answer: DNS is the owner name, IP the address of an A or AAAA record, PrimaryName the
        /// canonical name of a CNAME record.
        /// </summary>
        public class ResourceRecord
        {
            public ushort Type { get; internal set; }
            public string DNS { get; internal set; }
            public string PrimaryName { get; internal set; }
            public IPAddress IP { get; internal set; }
        }
    }
}
