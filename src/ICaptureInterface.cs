using System.Collections.Generic;
using SharedUtils.Pcap;

/// <summary>
/// One capture interface: the file that holds it, its link type and the byte order of its
/// records.
/// </summary>
public interface ICaptureInterface
{
    CaptureFile File { get; }

    bool IsLittleEndian { get; }

    PcapFrame.DataLinkTypeEnum GetDataLinkType();

    IList<string> Comments { get; }

    long Offset { get; }
}
