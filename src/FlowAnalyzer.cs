using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

public sealed partial class FlowAnalyzer : ITrafficCounter, IDisposable
{
    private readonly List<CaptureFile> files;
    private readonly IMembershipSet<FlowUtils.FiveTuple> filter;
    private readonly bool parseDns;
    private readonly bool detectDuplicates;
    /// <summary>
    /// Frames and bytes of the pipelines finished so far.
    /// </summary>
    private long frameCount;
    private long byteCount;
    private readonly List<Tuple<CaptureFile, CaptureFile>> duplicateFiles = new List<Tuple<CaptureFile, CaptureFile>>();
    private readonly Dictionary<IPAddress, HashSet<string>> addressTags = new Dictionary<IPAddress, HashSet<string>>();
    private readonly Dictionary<IPAddress, double> dnsErrorShares = new Dictionary<IPAddress, double>();

    /// <summary>
    /// parseDns collects DNS names and answer/error counts; detectDuplicates looks for files that
    /// hold the same frames.
    /// </summary>
    public FlowAnalyzer(List<CaptureFile> files, IMembershipSet<FlowUtils.FiveTuple> filter, bool parseDns, bool detectDuplicates)
    {
        this.files = files;
        this.filter = filter;
        this.parseDns = parseDns;
        this.detectDuplicates = detectDuplicates;
    }

    public List<CaptureFile> GetFiles()
    {
        return files;
    }

    /// <summary>
    /// Names per address, from DNS answers and the files' name records.
    /// </summary>
    public Dictionary<IPAddress, HashSet<string>> GetAddressTags()
    {
        return addressTags;
    }

    /// <summary>
    /// Per DNS client address, the share of its DNS responses that were errors.
    /// </summary>
    public Dictionary<IPAddress, double> GetDnsErrorShares()
    {
        return dnsErrorShares;
    }

    /// <summary>
    /// Pairs of files found to hold the same frames, the lower version first.
    /// </summary>
    public List<Tuple<CaptureFile, CaptureFile>> GetDuplicateFiles()
    {
        return duplicateFiles;
    }

    /// <summary>
    /// Frames read by the finished pipelines.
    /// </summary>
    public long GetCount()
    {
        return frameCount;
    }

    /// <summary>
    /// Bytes read by the finished pipelines.
    /// </summary>
    public long GetTotalLength()
    {
        return byteCount;
    }

    /// <summary>
    /// Bytes read of all files against their sizes, e.g. 5 of 20 bytes gives 25.
    /// </summary>
    public int GetProgressPercent()
    {
        return (int)(100L * files.Sum(file => file.GetLength()) / files.Sum(file => file.GetFile().Length));
    }

    /// <summary>
    /// The first frame time of all files; unknown start times are skipped.
    /// </summary>
    public DateTime GetEarliestStartTime()
    {
        return files.Select(file => file.GetStartTime()).Where(time => time > DateTime.MinValue).DefaultIfEmpty(DateTime.MaxValue).Min();
    }

    /// <summary>
    /// The last frame time of all files; unknown end times are skipped.
    /// </summary>
    public DateTime GetLatestEndTime()
    {
        return files.Select(file => file.GetEndTime()).Where(time => time < DateTime.MaxValue).DefaultIfEmpty(DateTime.MinValue).Max();
    }

    /// <summary>
    /// Peeks at the next packet of every pipeline but the excluded one, and returns the earliest
    /// with its pipeline; both are null when none has a packet left.
    /// </summary>
    private Tuple<CaptureRecord, PacketPipeline> FindEarliestPeer(SortedSet<PacketPipeline> running, PacketPipeline exclude)
    {
        CaptureRecord earliest = null;
        PacketPipeline source = null;
        foreach (PacketPipeline pipeline in running)
        {
            PacketRecord next = pipeline == exclude ? null : pipeline.ReadNext();
            if (next != null && (earliest == null || next.GetCaptureRecord().GetHeader().GetTimestamp() < earliest.GetHeader().GetTimestamp()))
            {
                earliest = next.GetCaptureRecord();
                source = pipeline;
            }
        }
        return new Tuple<CaptureRecord, PacketPipeline>(earliest, source);
    }

    /// <summary>
    /// The pipelines are disposed as they finish or when the enumeration ends, so nothing is left
    /// to release.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Merges packets from all capture files in timestamp order, yielding at most about limit
    /// packets overall.
    /// </summary>
    public IEnumerable<PacketRecord> EnumeratePacketsFrom(long limit)
    {
        SortedList<DateTime, CaptureFile> filesByTime = new SortedList<DateTime, CaptureFile>();
        foreach (CaptureFile file in files)
        {
            RecordHeader header = file.ReadFirstHeader();
            if (header != null)
            {
                DateTime timestamp = header.GetTimestamp();
                // Files starting at the same instant are nudged by one tick so each keeps a
                // distinct sorted key.
                while (filesByTime.ContainsKey(timestamp))
                    timestamp = timestamp.AddTicks(1L);
                filesByTime.Add(timestamp, file);
            }
        }
        // Files open in start-time order; one pipeline is added only when the newest one becomes
        // the earliest, so few files are open at once.
        Queue<CaptureFile> queue = new Queue<CaptureFile>();
        foreach (CaptureFile file in filesByTime.Values)
            queue.Enqueue(file);
        if (queue.Count > 0)
        {
            SortedSet<PacketPipeline> running = new SortedSet<PacketPipeline>();
            PacketPipeline latest = new PacketPipeline(queue.Dequeue(), filter, parseDns);
            running.Add(latest);
            Dictionary<IPAddress, long> answerCounts = new Dictionary<IPAddress, long>();
            Dictionary<IPAddress, long> errorCounts = new Dictionary<IPAddress, long>();
            try
            {
                while (running.Count > 0 && frameCount < limit)
                {
                    PacketPipeline current = FindEarliestPeer(running, null).Item2;
                    // If no running pipeline has a packet, the rest are disposed and dropped and the
                    // next file is opened; with no files left the loop ends.
                    while (current == null)
                    {
                        if (queue.Count > 0)
                        {
                            foreach (PacketPipeline pipeline in running)
                                pipeline.Dispose();
                            running.Clear();
                            latest = new PacketPipeline(queue.Dequeue(), filter, parseDns);
                            running.Add(latest);
                            current = FindEarliestPeer(running, null).Item2;
                        }
                        else
                            break;
                    }
                    if (current == null)
                        break;
                    // When the newest file leads, the next file may hold earlier packets, so it is
                    // opened before comparing.
                    if (ReferenceEquals(current, latest) && queue.Count > 0)
                    {
                        latest = new PacketPipeline(queue.Dequeue(), filter, parseDns);
                        running.Add(latest);
                    }
                    var peer = FindEarliestPeer(running, current).Item1;
                    PacketRecord packet = current.Dequeue();
                    long count = 0L;
                    // Packets flow from the current file until one is later than the earliest packet
                    // in another file.
                    while (packet != null && count < limit && (peer == null || packet.GetCaptureRecord().GetHeader().GetTimestamp() <= peer.GetHeader().GetTimestamp()))
                    {
                        // Identical packets with equal timestamps in two files mark the files as
                        // overlapping; the pair is stored in version order so each pair is recorded
                        // once.
                        if (detectDuplicates && peer != null && packet.GetCaptureRecord().GetHeader().GetTimestamp() == peer.GetHeader().GetTimestamp() && packet.GetCaptureRecord().GetPayload().Length == peer.GetPayload().Length && ArrayComparer.AreEqual(packet.GetCaptureRecord().GetPayload(), peer.GetPayload()))
                        {
                            Tuple<CaptureFile, CaptureFile> pair;
                            if (peer.GetHeader().GetSource().File.GetFileNumber() < current.GetSource().GetFileNumber())
                                pair = new Tuple<CaptureFile, CaptureFile>(peer.GetHeader().GetSource().File, current.GetSource());
                            else
                                pair = new Tuple<CaptureFile, CaptureFile>(current.GetSource(), peer.GetHeader().GetSource().File);
                            if (!duplicateFiles.Contains(pair))
                                duplicateFiles.Add(pair);
                        }
                        yield return packet;
                        count++;
                        packet = current.Dequeue();
                    }
                    if (packet != null)
                    {
                        // The packet that stopped the run is put back, so it is read first when this
                        // pipeline leads again.
                        current.Reorder(packet);
                        if (count < limit)
                            continue;
                    }
                    // A pipeline reaching here is either empty or hit the limit; its counts are added
                    // and it is disposed.
                    running.Remove(current);
                    frameCount = frameCount + current.FrameCount;
                    byteCount = byteCount + current.GetCount();
                    // DNS names and answer/error counts are collected only when DNS parsing is on.
                    if (parseDns)
                    {
                        foreach (Tuple<IPAddress, string> record in current.GetDnsRecords())
                        {
                            if (GetAddressTags().ContainsKey(record.Item1))
                                GetAddressTags()[record.Item1].Add(record.Item2);
                            else
                                GetAddressTags().Add(record.Item1, new HashSet<string>(new string[] { record.Item2 }));
                        }
                        foreach (KeyValuePair<IPAddress, long> entry in current.GetErrorAddresses())
                        {
                            if (errorCounts.ContainsKey(entry.Key))
                                errorCounts[entry.Key] += entry.Value;
                            else
                                errorCounts.Add(entry.Key, entry.Value);
                        }
                        foreach (KeyValuePair<IPAddress, long> entry in current.GetAnswerAddresses())
                        {
                            if (answerCounts.ContainsKey(entry.Key))
                                answerCounts[entry.Key] += entry.Value;
                            else
                                answerCounts.Add(entry.Key, entry.Value);
                        }
                    }
                    current.Dispose();
                }
            }
            finally
            {
                // Pipelines still running when the limit is reached or the caller stops early
                // are released here.
                foreach (PacketPipeline pipeline in running)
                    pipeline.Dispose();
            }
            // Per address, the error share is errors / (answers + errors); 3 errors and 1 answer
            // give 0.75, and errors with no answers give 1.
            foreach (KeyValuePair<IPAddress, long> entry in errorCounts)
            {
                if (answerCounts.ContainsKey(entry.Key))
                    GetDnsErrorShares().Add(entry.Key, (double)entry.Value / (double)(answerCounts[entry.Key] + entry.Value));
                else
                    GetDnsErrorShares().Add(entry.Key, 1d);
            }
            // Names resolved inside attribute-carrying files are added to the same address tags.
            foreach (CaptureFile file in files.Where(f => f is PcapNgFile))
            {
                foreach (KeyValuePair<IPAddress, string> address in ((PcapNgFile)file).GetResolvedAddresses())
                {
                    if (GetAddressTags().ContainsKey(address.Key))
                        GetAddressTags()[address.Key].Add(address.Value);
                    else
                        GetAddressTags().Add(address.Key, new HashSet<string>(new string[] { address.Value }));
                }
            }
        }
    }
}
