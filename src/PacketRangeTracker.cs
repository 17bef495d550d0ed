using System.Collections.Generic;

/// <summary>
/// Accumulates, for a capture file, the earliest and latest record, the distinct interfaces seen and
/// a record count.
/// </summary>
public sealed class PacketRangeTracker
{
    private CaptureFile captureFile;
    private RecordHeader earliest;
    private RecordHeader latest;
    private HashSet<ICaptureInterface> interfaces;
    private int count;

    public PacketRangeTracker(CaptureFile file)
    {
        captureFile = file;
        SetInterfaces(new HashSet<ICaptureInterface>());
    }

    public RecordHeader GetEarliest()
    {
        return earliest;
    }

    public void SetEarliest(RecordHeader header)
    {
        earliest = header;
    }

    public RecordHeader GetLatest()
    {
        return latest;
    }

    public void SetLatest(RecordHeader header)
    {
        latest = header;
    }

    public HashSet<ICaptureInterface> GetInterfaces()
    {
        return interfaces;
    }

    public void SetInterfaces(HashSet<ICaptureInterface> value)
    {
        interfaces = value;
    }

    public int GetCount()
    {
        return count;
    }

    public void SetCount(int value)
    {
        count = value;
    }

    public void Add(RecordHeader header)
    {
        // A record at an offset equal to the current earliest does not replace it, so the
        // first one seen is kept.
        if (GetEarliest() == null || header.GetOffset() < GetEarliest().GetOffset())
        {
            SetEarliest(header);
        }

        // Ties go to the newer call, so among equal offsets the last record added becomes
        // latest.
        if (GetLatest() == null || header.GetOffset() >= GetLatest().GetOffset())
        {
            SetLatest(header);
        }

        if (!GetInterfaces().Contains(header.GetSource()))
        {
            GetInterfaces().Add(header.GetSource());
        }
        var current = GetCount();
        SetCount(current + 1);
    }

    /// <summary>
    /// Requires both trackers to have earliest and latest set, otherwise it throws
    /// NullReferenceException. Interfaces are not merged, only the bounds and the count.
    /// </summary>
    public void Merge(PacketRangeTracker other)
    {
        if (GetEarliest().GetTimestamp() > other.GetEarliest().GetTimestamp())
        {
            SetEarliest(other.GetEarliest());
        }
        if (GetLatest().GetTimestamp() < other.GetLatest().GetTimestamp())
        {
            SetLatest(other.GetLatest());
        }
        SetCount(GetCount() + other.GetCount());
    }
}
