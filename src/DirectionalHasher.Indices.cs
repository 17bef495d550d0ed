using System.Collections.Generic;

internal sealed partial class DirectionalHasher : IIndexSource
{
    /// <summary>
    /// Each direction emits at most once per instance; the flag is set before the first yield, so
    /// even an unenumerated or empty call uses it up.
    /// </summary>
    public IEnumerable<int> GetIndices(
        int pass,
        Codec.FlowDirection direction,
        byte[] data,
        int offset,
        int length)
    {
        if (direction == Codec.FlowDirection.ClientToServer
            && !clientDone
           )
        {
            clientDone = true;

            for (
                var i = 0;
                i < System.Math.Min(chunkSize, length)
                && offset + i < data.Length;
                ++i)
            {
                // Client-to-server indices start from clientBase and server-to-client from
                // serverBase, with i * 16 leaving a slot for each folded byte value.
                var index =
                    (clientBase + (i * 16) + HashHelper.FoldNibble(data[offset + i]))
                    % Codec.CodecLimits.GetIndexLimit();
                yield return index;
            }
        }
        else if (direction == Codec.FlowDirection.ServerToClient
                 && !serverDone
                )
        {
            serverDone = true;

            for (
                var i = 0;
                i < System.Math.Min(chunkSize, length)
                && offset + i < data.Length;
                ++i)
            {
                var index =
                    (serverBase + (i * 16) + HashHelper.FoldNibble(data[offset + i]))
                    % Codec.CodecLimits.GetIndexLimit();
                yield return index;
            }
        }
    }
}
