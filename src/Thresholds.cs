/*
 * Five integer limits with defaults 255, 12, 96, 10 and 4, plus value equality over all five.
 * GetDefault returns one shared static instance, so calling a setter on it changes what every
 * later caller of GetDefault sees. AreEqual treats the same reference, including two nulls, as
 * equal, and a single null as unequal. GetHashCode mixes the five fields in a fixed order, so it
 * changes whenever a setter runs.
 */
using System;

internal sealed class Thresholds : IEquatable<Thresholds>
{
	public int GetMaxValue()
	{
		return this.maxValue;
	}

	public void SetMaxValue(int value)
	{
		this.maxValue = value;
	}

	public int GetWindowSize()
	{
		return this.windowSize;
	}

	public void SetWindowSize(int value)
	{
		this.windowSize = value;
	}

	public int GetIntervalSize()
	{
		return this.intervalSize;
	}

	public void SetIntervalSize(int value)
	{
		this.intervalSize = value;
	}

	public int GetRetryCount()
	{
		return this.retryCount;
	}

	public void SetRetryCount(int value)
	{
		this.retryCount = value;
	}

	public int GetDepthLimit()
	{
		return this.depthLimit;
	}

	public void SetDepthLimit(int value)
	{
		this.depthLimit = value;
	}

	public static Thresholds GetDefault()
	{
		return Thresholds.defaultThresholds;
	}

	public override bool Equals(object obj)
	{
		return Thresholds.AreEqual(this, obj as Thresholds);
	}

	public bool Equals(Thresholds other)
	{
		return Thresholds.AreEqual(this, other);
	}

	public static bool AreEqual(Thresholds first, Thresholds second)
	{
		// All five fields must match; any one difference makes the instances unequal.
		return object.ReferenceEquals(first, second) || (first != null && second != null && first.GetMaxValue() == second.GetMaxValue() && first.GetWindowSize() == second.GetWindowSize() && first.GetIntervalSize() == second.GetIntervalSize() && first.GetRetryCount() == second.GetRetryCount() && first.GetDepthLimit() == second.GetDepthLimit());
	}

	public override int GetHashCode()
	{
		return ((((-8832819 + this.GetMaxValue().GetHashCode()) * -1521134295 + this.GetWindowSize().GetHashCode()) * -1521134295 + this.GetIntervalSize().GetHashCode()) * -1521134295 + this.GetRetryCount().GetHashCode()) * -1521134295 + this.GetDepthLimit().GetHashCode();
	}

	private int maxValue = 255;

	private int windowSize = 12;

	private int intervalSize = 96;

	private int retryCount = 10;

	private int depthLimit = 4;

	private static readonly Thresholds defaultThresholds = new Thresholds();
}
