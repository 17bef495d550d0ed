using System.Collections.Generic;
using System.Windows.Forms;
using FlowUtils;

public sealed partial class FlowTranscriptForm : Form
{
    /// <summary>
    /// Re-reads one flow's packets from its files; without a Flow it yields nothing.
    /// </summary>
    private IEnumerable<PacketRecord> GetPackets(FiveTuple fiveTuple)
    {
        if (Flow != null)
        {
            List<PacketPipeline> pipelines = new List<PacketPipeline>();
            FilterSet<FiveTuple> filter = new FilterSet<FiveTuple>(true);
            // A null tuple means the window's own flow.
            if (fiveTuple == null)
                filter.Add(Flow.FiveTuple);
            else
                filter.Add(fiveTuple);
            foreach (CaptureFile file in Flow.GetFileRanges().Keys)
            {
                // Each file is read only between the flow's first and last packet positions there.
                SortedList<long, long> ranges = new SortedList<long, long>();
                ranges.Add(Flow.GetFileRanges()[file].GetFirst().GetPosition(), Flow.GetFileRanges()[file].GetLast().GetPosition());
                pipelines.Add(new PacketPipeline(file, filter, ranges, false, false));
            }
            // Merges the per-file pipelines into one time-ordered stream.
            foreach (PacketRecord packet in SortedRecordEnumerables.Merge(pipelines, 1024, null))
                yield return packet;
        }
    }
}
