/// <summary>
/// Mutable holder of a length and a marked flag, read and written only through getter and setter
/// pairs.
/// </summary>
internal sealed class OffsetState
{
    private int length;
    private bool marked;

    public OffsetState()
    {
    }

    public int GetLength() => length;

    public void SetLength(int value)
    {
        this.length = value;
    }

    public bool IsMarked() => marked;

    public void SetMarked(bool value)
    {
        this.marked = value;
    }
}
