// Replaces part of the outside library SharedUtils that the program was built against. This is a
// plain stand-in: converting Windows event-trace (ETL) captures would outgrow its one caller, so
// the constructor refuses every file.
using System;
using System.Collections.Generic;
using System.IO;

namespace SharedUtils.Pcap
{
    public sealed class EtlParser : IDisposable
    {
        public EtlParser(string path)
        {
            throw new InvalidDataException("ETL capture files are not supported: " + path);
        }

        public List<PcapFrame.DataLinkTypeEnum> DataLinkTypes { get; } = new List<PcapFrame.DataLinkTypeEnum>();

        /// <summary>Returns the next frame, or null at the end.</summary>
        public PcapFrame ReadPcapPacketBlocking()
        {
            return null;
        }

        public void Dispose()
        {
        }
    }
}
