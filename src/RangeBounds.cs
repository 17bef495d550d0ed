/// <summary>
/// Protocol layer that carries a start and an end position through plain getters and setters. Its
/// segment type is the fixed code 2.
/// </summary>
internal sealed class RangeBounds : ProtocolLayer
{
    private int start;
    private int end;

    public RangeBounds()
    {
    }

    public int GetStart()
    {
        return this.start;
    }

    public void SetStart(int value)
    {
        this.start = value;
    }

    public int GetEnd()
    {
        return this.end;
    }

    public void SetEnd(int value)
    {
        this.end = value;
    }

    public override byte GetSegmentType()
    {
        return 2;
    }
}
