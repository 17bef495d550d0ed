/// <summary>
/// Holds one chunk's index, payload bytes, timestamp and checksum as plain get and set pairs with
/// no checks, so a null payload or any number is stored and returned as given.
/// </summary>
internal sealed class RawChunk : ReadOptions
{
    int index;
    byte[] payload;
    long timestamp;

    int checksum;

    public RawChunk()
    {
    }

    public int GetIndex()
    {
        return index;
    }

    public void SetIndex(int value)
    {
        index = value;
    }

    /// <summary>
    ///     Gets the packet bytes.
    /// </summary>
    public byte[] GetPayload()
    {
        return payload;
    }

    public void SetPayload(byte[] value)
    {
        payload = value;
    }

    /// <summary>
    ///     Gets the capture timestamp.
    /// </summary>
    public long GetTimestamp()
    {
        return timestamp;
    }

    public void SetTimestamp(long value)
    {
        timestamp = value;
    }

    public int GetChecksum()
    {
        return checksum;
    }

    public void SetChecksum(int value)
    {
        checksum = value;
    }
}
