using System;
using System.Linq;

/// <summary>
/// One index source's part of a protocol profile: how often each bin of the feature vector was hit.
/// A trained model holds probabilities; a profile being built holds counts until Finish.
/// </summary>
public sealed class Codec
{
    public enum FlowDirection { Unknown, ClientToServer, ServerToClient }

    /// <summary>
    /// The sizes the index sources build their bins from. Every bin lies in [0, GetVectorSize()).
    /// </summary>
    internal static class CodecLimits
    {
        internal static ushort GetVectorSize() { return 1024; }
        internal static int GetIndexLimit() { return GetVectorSize(); }
        internal static int GetTableSize() { return GetVectorSize(); }
        internal static int GetBlockSize() { return GetVectorSize(); }
        /// <summary>Bits of a bin number: log2 of the vector size.</summary>
        internal static int GetHashBits() { return 10; }
        internal static int GetMaxSegmentSize() { return 1500; }
    }

    /// <summary>
    /// A bin the model never saw counts as this probability, so that one unseen bin costs about 13
    /// bits instead of making the divergence infinite.
    /// </summary>
    private const double MinProbability = 1e-4;

    private readonly string name;
    private readonly double[] values;
    private ulong count;
    private readonly TimeSpan duration;

    public Codec(string name, double[] values, ulong count, TimeSpan duration)
    {
        this.name = name;
        this.values = values;
        this.count = count;
        this.duration = duration;
    }

    internal string GetName() { return name; }

    internal ulong GetCount() { return count; }

    /// <summary>
    /// Bins outside the vector wrap around it, as the sources that reduce their own bins do.
    /// </summary>
    internal void Add(int bin)
    {
        values[(bin % values.Length + values.Length) % values.Length]++;
        count++;
    }

    /// <summary>Turns the counts into probabilities.</summary>
    internal void Finish()
    {
        double sum = values.Sum();
        if (sum > 0)
            for (int i = 0; i < values.Length; i++)
                values[i] /= sum;
    }

    /// <summary>
    /// Kullback-Leibler divergence, in bits, of this distribution from the model's. Both sides are
    /// normalised here, so counts and probabilities can be compared. 0 means the same distribution.
    /// </summary>
    internal double GetDivergence(Codec model)
    {
        double sum = values.Sum(), modelSum = model.values.Sum(), divergence = 0;
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] <= 0)
                continue;
            double p = values[i] / sum;
            double q = modelSum > 0 && i < model.values.Length ? model.values[i] / modelSum : 0;
            divergence += p * Math.Log(p / Math.Max(q, MinProbability), 2);
        }
        return divergence;
    }
}
