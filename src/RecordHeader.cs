using System;

/// <summary>
/// Where one record lies in its capture file, which interface it came from, when it was captured
/// and how many of its bytes were kept.
/// </summary>
public sealed class RecordHeader
{
    private readonly ICaptureInterface source;
    private readonly long offset;
    private readonly int frameNumber;
    private readonly DateTime timestamp;
    private readonly uint capturedLength;
    private readonly uint originalLength;

    internal RecordHeader(ICaptureInterface source, long offset, int frameNumber, DateTime timestamp, uint capturedLength, uint originalLength)
    {
        this.source = source;
        this.offset = offset;
        this.frameNumber = frameNumber;
        this.timestamp = timestamp;
        this.capturedLength = capturedLength;
        this.originalLength = originalLength;
    }

    public ICaptureInterface GetSource() => source;

    /// <summary>
    /// File position of the record's first byte.
    /// </summary>
    public long GetOffset() => offset;

    /// <summary>
    /// Number of the record in its read, counted from 1.
    /// </summary>
    public int GetFrameNumber() => frameNumber;

    public DateTime GetTimestamp() => timestamp;

    public uint GetCapturedLength() => capturedLength;

    public uint GetOriginalLength() => originalLength;
}
