/*
 * Aggregates flows that share an endpoint key, keeps byte totals normalised to the key's roles,
 * and estimates whether the flows' start times recur on a fixed period. The constructor derives
 * the key from the first flow and then passes that flow through AddFlow, which every later flow
 * also goes through; equality and hashing use only the key. EstimatePeriodicity collects distinct
 * start times, bounds the candidate period between MinGap and MaxGap, optionally seeds candidates
 * from a log-spaced gap histogram, and calls FindBestPeriod. That search scans window sizes with
 * MeasurePeriodMisses, ranks them with ScorePeriod, refines the best, and scores the winner by
 * phase-binned entropy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FlowUtils;
using SharedUtils;

/// <summary>
/// A group of 5-tuple flows between two addresses.
/// </summary>
internal sealed class FlowRoundTripTracker : IEquatable<FlowRoundTripTracker>
{
	/// <summary>
	/// Upper bound on any candidate period; the observed span is clamped to it and accepted
	/// interval samples must stay below it.
	/// </summary>
	readonly TimeSpan MaxGap = TimeSpan.FromHours(22);
	/// <summary>
	/// Gaps at or below this count as one burst: such start times are skipped when measuring
	/// spacing, and spans must exceed it to be accepted as candidates.
	/// </summary>
	readonly TimeSpan MinGap = TimeSpan.FromSeconds(9);

	List<IFlowListener> flows;
	EndPointKey flowKey;
	HashSet<string> tags;
	long serverBytes;
	long clientBytes;
	/// <summary>
	/// Distinct five-tuples among the added flows, while flows keeps every added listener, repeats
	/// included.
	/// </summary>
	readonly HashSet<FiveTuple> uniqueFlows = new HashSet<FiveTuple>();

	internal FlowRoundTripTracker(IFlowListener a, EndPointKey flowKey = null)
	{
		flows = new List<IFlowListener>();
		// Without an explicit key, the key uses the five-tuple endpoint that did not initiate,
		// plus the initiator's address and the protocol.
		if (flowKey != null)
			this.flowKey = flowKey;
		else
			if (a.FiveTuple.EndPointBig == a.InitiatingEndPoint)
			this.flowKey = new EndPointKey(a.FiveTuple.EndPointSmall, a.InitiatingEndPoint.Address, a.FiveTuple.Protocol);
		else
			this.flowKey = new EndPointKey(a.FiveTuple.EndPointBig, a.InitiatingEndPoint.Address, a.FiveTuple.Protocol);
		// This must run after flowKey is set, because AddFlow uses the key to decide which byte
		// count goes to which side.
		AddFlow(a);
	}

	internal EndPointKey GetFlowKey() { return flowKey; }

	internal IList<IFlowListener> GetFlows() { return flows; }

	internal HashSet<FiveTuple> GetUniqueFlows() { return uniqueFlows; }

	internal long GetServerBytes()
	{
		return serverBytes;
	}

	internal long GetClientBytes()
	{
		return clientBytes;
	}

	public HashSet<string> GetLabels()
	{
		// Created lazily so callers can add labels without calling SetLabels first.
		if (tags == null)
			tags = new HashSet<string>();
		return tags;
	}

	public void SetLabels(HashSet<string> value)
	{
		tags = value;
	}

	public TimeSpan GetDuration()
	{
		// Sums per-flow durations, so overlapping flows are counted more than once and the total
		// can exceed the wall-clock span.
		return TimeSpan.FromTicks(GetFlows().Sum(a => a.Duration.Ticks));
	}

	internal Tuple<string, double> GetProtocolGuess()
	{
		return new Tuple<string, double>(ServiceTableLabels.NotAvailable, 0);
	}

	internal void AddFlow(IFlowListener a)
	{
		flows.Add(a);

		if (!GetUniqueFlows().Contains(a.FiveTuple))
			GetUniqueFlows().Add(a.FiveTuple);

		// Flows started toward the key's endpoint keep their direction. Flows started by the key's
		// endpoint have their server and client counts swapped, so the totals always follow the
		// key's roles.
		if (!a.InitiatingEndPoint.Equals(flowKey.GetEndPoint()))
		{
			serverBytes += a.ApplicationLayerDataBytesServer;
			clientBytes += a.ApplicationLayerDataBytesClient;
		}
		else
		{
			serverBytes += a.ApplicationLayerDataBytesClient;
			clientBytes += a.ApplicationLayerDataBytesServer;
		}
	}

	public override int GetHashCode()
	{
		return flowKey.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		// Objects of other types go to object.Equals, which compares references and so returns
		// false for them.
		if (obj is FlowRoundTripTracker)
			return Equals(obj as FlowRoundTripTracker);
		return base.Equals(obj);
	}

	public bool Equals(FlowRoundTripTracker other)
	{
		// other must be non-null; the comparison is left to the key's MatchesKey.
		return flowKey.MatchesKey(other.flowKey);
	}

	public double EstimatePeriodicity(bool computeKeepalive, out TimeSpan minKeepaliveInterval)
	{
		minKeepaliveInterval = default(TimeSpan);
		// Fewer than three flows, or fewer than three distinct start times, leave no spacing
		// pattern to measure, so the score is 0.
		if (flows.Count < 3)
			return 0D;

		int i;
		SortedSet<DateTime> timestamps = new SortedSet<DateTime>();
		foreach (var a in flows)
			timestamps.Add(((IFlow)a).GetStartTime());
		if (timestamps.Count < 3)
			return 0D;

		// Span from the first start to the last: under MinGap the score is 0, and above MaxGap the
		// span is clamped.
		TimeSpan maxPossibleTimeout = timestamps.Max.Subtract(timestamps.Min);
		if (maxPossibleTimeout < MinGap)
			return 0;
		if (maxPossibleTimeout > MaxGap)
			maxPossibleTimeout = MaxGap;
		// Finds the smallest gap above MinGap, measured from the last accepted time; times within
		// MinGap of it are skipped so a burst counts once. Starts at 0s, 5s, 60s and 125s: 5s is
		// skipped, 60s gives a 60s gap, and the 65s gap is larger, so minPositive is 60s.
		TimeSpan minPositive = maxPossibleTimeout;
		DateTime last = DateTime.MinValue;
		foreach (var a in timestamps)
		{
			TimeSpan delta = a.Subtract(last);
			if (delta > MinGap)
			{
				if (delta < minPositive)
					minPositive = delta;
				last = a;
			}
		}

		List<TimeSpan> myList = new List<TimeSpan>();
		if (computeKeepalive)
		{
			// With factor 1.02, bucket r holds gaps around MinGap times 1.02^r. The three busiest
			// pairs of adjacent buckets become candidate periods, and their sum caps the upper
			// bound. Bucket 50 gives 9s times 1.02^51, about 24.7s.
			double clockPositionFactorFine = 1.02;
			int[] intervalContent = BuildGapHistogram(timestamps, clockPositionFactorFine, MinGap);
			int[] p = new int[intervalContent.Length];
			int[] pIndices = new int[intervalContent.Length];
			for (i = 0; i < intervalContent.Length - 1; i++)
			{
				p[i] = intervalContent[i] + intervalContent[i + 1];
				pIndices[i] = i;
			}
			Array.Sort(p, pIndices);

			long minZPositive = 0;
			foreach (int r in pIndices.Reverse().Take(3))
			{
				long t = (long)(MinGap.Ticks * Math.Pow(clockPositionFactorFine, r + 1));
				minZPositive += t;
				myList.Add(new TimeSpan(t));
			}
			maxPossibleTimeout = new TimeSpan(Math.Min(maxPossibleTimeout.Ticks, minZPositive));
		}

		double clockPositionFactorCoarse = 0.9;
		// The lower bound is 90% of the smallest spaced gap, so a period slightly shorter than
		// observed is still scanned; the upper bound is at most 5000 times that.
		minPositive = new TimeSpan((long)(minPositive.Ticks * clockPositionFactorCoarse));
		maxPossibleTimeout = new TimeSpan(Math.Min(maxPossibleTimeout.Ticks, minPositive.Ticks * 5000));

		// The search runs on times with an extra point placed MinGap before each burst start, and
		// the histogram candidates in myList are tried as well.
		return FindBestPeriod(CreateShiftedTimes(timestamps, MinGap), minPositive, maxPossibleTimeout, myList, clockPositionFactorCoarse, out minKeepaliveInterval);
	}

	/// <summary>
	/// The score rises with the square root of the number of matched spans and falls as the miss
	/// grows relative to the window; the 0.001 times window term keeps a zero miss finite. A 60s
	/// window with a 6s miss and 4 spans scores 2 times 60/6.06, about 19.8. When timestamps are
	/// given, windows at 2x, 3x and so on are scored without further recursion and added after
	/// dividing by the multiple, which favours periods whose multiples also fit.
	/// </summary>
	private double ScorePeriod(Tuple<long, List<TimeSpan>> searchResult, TimeSpan windowSize, DateTime[] timestamps, int harmonics)
	{
		if (searchResult.Item2.Count > 0)
		{
			double likelihood = 0;
			if (timestamps != null && timestamps.Length != 0)
			{
				for (int i = 0; i < harmonics; i++)
				{
					int multiple = 2 + i;
					TimeSpan harmonicWindow = new TimeSpan(windowSize.Ticks * multiple);
					Tuple<long, List<TimeSpan>> harmonicResult = MeasurePeriodMisses(timestamps, harmonicWindow, true);
					likelihood += ScorePeriod(harmonicResult, harmonicWindow, null, 0) / multiple;
				}
			}
			return likelihood + Math.Sqrt(searchResult.Item2.Count) * windowSize.Ticks / (searchResult.Item1 + windowSize.Ticks * 0.001);
		}
		return 0D;
	}

	/// <summary>
	/// Each time more than minPositive after the last time that triggered is preceded by an extra
	/// point minPositive earlier; other times pass through alone.
	/// </summary>
	private IEnumerable<DateTime> CreateShiftedTimes(IEnumerable<DateTime> timestamps, TimeSpan minPositive)
	{
		DateTime last = DateTime.MinValue;
		foreach (var a in timestamps)
		{
			if (a.Subtract(last) > minPositive)
			{
				yield return a.Subtract(minPositive);
				last = a;
			}
			yield return a;
		}
	}

	/// <summary>
	/// The highest likelihood combined with the best keepalive interval. Both depend on both, but we have to choose one.
	/// </summary>
	private Tuple<double, TimeSpan> SearchPeriodCandidates(DateTime[] initiationTimestamps, int windowDelayFactor, TimeSpan earliestPossibleBestTimeout, TimeSpan maximumWindow, List<TimeSpan> myList, double v)
	{
		// windowDelayFactor leading times are skipped, and each recursion skips 2k+1, so later
		// passes look only at the tail of the series.
		DateTime[] arr = initiationTimestamps.Skip(windowDelayFactor).ToArray();

		Tuple<double, TimeSpan> bestIntervalAndLikelihood = new Tuple<double, TimeSpan>(0, default(TimeSpan));

		Dictionary<TimeSpan, double> r = new Dictionary<TimeSpan, double>();
		// Window sizes step geometrically from maximumWindow down to earliestPossibleBestTimeout;
		// with v 0.9, a 100s window is followed by 90s, 81s and so on.
		for (long l = maximumWindow.Ticks; l >= earliestPossibleBestTimeout.Ticks; l = (long)((l) * v))
		{
			TimeSpan windowSize = new TimeSpan(l);
			Tuple<long, List<TimeSpan>> bestLikelihoodAndPointsMissed = MeasurePeriodMisses(arr, windowSize, true);

			// Takes up to three spans from around the middle of the matched list, each keyed by
			// its exact length and keeping the best score seen for it.
			foreach (var flowInterval in bestLikelihoodAndPointsMissed.Item2.Skip(bestLikelihoodAndPointsMissed.Item2.Count / 2 - 1).Take(3))
			{
				double recall = ScorePeriod(bestLikelihoodAndPointsMissed, windowSize, arr, 2);
				if (r.ContainsKey(flowInterval))
				{
					if (r[flowInterval] < recall)
						r[flowInterval] = recall;
				}
				else
					if (flowInterval > MinGap && flowInterval < MaxGap)
					r.Add(flowInterval, recall);
			}
			// A window that matched no spans is recorded under its own size, scored as the miss
			// divided by the window length.
			if (bestLikelihoodAndPointsMissed.Item2.Count == 0)
				r.Add(windowSize, (double)bestLikelihoodAndPointsMissed.Item1 / l);
		}

		// Sort possible intervals by their expected recall.
		TimeSpan[] rKeysArray = r.Keys.ToArray();
		// Keys are ordered by ascending score and then reversed, and the top ten are appended to
		// myList in place, so the caller's list grows.
		Array.Sort(r.Values.ToArray(), rKeysArray);
		var rKeys = rKeysArray.Reverse();
		foreach (var interval in rKeys.Take(10))
			myList.Add(new TimeSpan(interval.Ticks));
		foreach (var interval in myList)
		{
			TimeSpan windowSize = interval;
			// Each candidate is refined up to three times by moving the window to the median of
			// its matched spans. Refinement stops when the median equals the window or falls
			// outside the MinGap to MaxGap range.
			for (int iterations = 3; iterations-- > 0; )
			{
				Tuple<long, List<TimeSpan>> patternSearchResult = MeasurePeriodMisses(arr, windowSize, true);
				double likelihood = ScorePeriod(patternSearchResult, windowSize, arr, 2);
				if (likelihood > bestIntervalAndLikelihood.Item1)
					bestIntervalAndLikelihood = new Tuple<double, TimeSpan>(likelihood, windowSize);

				if (iterations > 0 && patternSearchResult.Item2.Count > 0)
				{
					List<TimeSpan> intervalOptions = patternSearchResult.Item2;
					intervalOptions.Sort();
					TimeSpan nextWindowSize = intervalOptions[(intervalOptions.Count - 1) / 2];
					if (nextWindowSize == windowSize || nextWindowSize < MinGap || nextWindowSize > MaxGap)
						break;

					windowSize = nextWindowSize;
				}
			}
		}
		// Recursion continues while at least 2k+4 times remain: for k=0 it needs 4 times and the
		// next pass skips 1, then 3, then 7. The recursive pass starts with an empty candidate
		// list and wins only with a strictly higher likelihood.
		if (initiationTimestamps.Count() < windowDelayFactor * 2 + 1+3)
		{
			return bestIntervalAndLikelihood;
		}

		var infiniteWindowLVA = SearchPeriodCandidates(initiationTimestamps, windowDelayFactor * 2 + 1, earliestPossibleBestTimeout, maximumWindow, new List<TimeSpan>(), v);
		if (infiniteWindowLVA.Item1 > bestIntervalAndLikelihood.Item1)
			return infiniteWindowLVA;
		return bestIntervalAndLikelihood;
	}

	private double FindBestPeriod(IEnumerable<DateTime> initiationTimestamps, TimeSpan minTimeout, TimeSpan maxTimeout, List<TimeSpan> myList, double v, out TimeSpan minKeepalive)
	{
		// The period search uses at most the first 100 times. The return value is the phase-binned
		// entropy of the chosen period, times 100, and the period itself comes out as
		// minKeepalive.
		DateTime[] initTs = initiationTimestamps.Take(100).ToArray();
		if (initTs.Length < 3)
		{
			minKeepalive = default(TimeSpan);
			return 0;
		}
		var intervalAndLikelihood = SearchPeriodCandidates(initTs, 0, minTimeout, maxTimeout, myList, v);
		minKeepalive = intervalAndLikelihood.Item2;
		return ComputeEntropy(initiationTimestamps, intervalAndLikelihood.Item2.Ticks);

	}

	/// <summary>
	/// Each coarse candidate from a 128-bin scan between the two bounds is widened to a range from
	/// diff times v to diff divided by v, and appended to timeouts. Every range in timeouts is then
	/// rescanned with 512 bins in steps of 0.9995, and the highest score wins; it is returned as a
	/// percentage together with its period.
	/// </summary>
	private double ScoreCandidates(SortedSet<DateTime> timestamps, TimeSpan maxPossibleTimeout, TimeSpan maxPlausibleTimeout, List<Tuple<TimeSpan, TimeSpan>> timeouts, double v, out TimeSpan timeout)
	{
		KeyValuePair<double, TimeSpan> r = new KeyValuePair<double, TimeSpan>(0, default(TimeSpan));

		foreach (TimeSpan diff in BuildScaledCandidates(maxPossibleTimeout, maxPlausibleTimeout, 128, timestamps, v, 8).Values)
			timeouts.Add(new Tuple<TimeSpan, TimeSpan>(new TimeSpan((long)(diff.Ticks * v)), new TimeSpan((long)(diff.Ticks / v))));

		SortedList<double, TimeSpan> dl = null;
		foreach (var item in timeouts)
		{
			dl = BuildScaledCandidates(item.Item1, item.Item2, 512, timestamps, 0.9995, 1);
			if (dl.Count > 0)
			{
				if (dl.Last().Key > r.Key)
					r = dl.Last();
			}
		}

		timeout = r.Value;
		return 100 * r.Key;
	}

	/// <summary>
	/// Counts the gaps between consecutive times that exceed minSpacing into logarithmic buckets,
	/// using only the first 65535 times. Returns null when the clamped span is below minSpacing,
	/// and drops gaps past the last bucket. With v 1.02 and minSpacing 9s, a 30s gap lands in
	/// bucket floor(log base 1.02 of 3.33), which is 60.
	/// </summary>
	private int[] BuildGapHistogram(SortedSet<DateTime> timestamps, double v, TimeSpan minSpacing)
	{
		TimeSpan maxRange = timestamps.Last().Subtract(timestamps.First());
		if (maxRange > MaxGap)
			maxRange = MaxGap;
		if (maxRange < minSpacing)
			return null;

		int[] counts = new int[LogBucket(maxRange, minSpacing, v) + 1];
		const int maxCount = 65535;
		DateTime last = DateTime.MinValue;
		foreach (var a in timestamps.Take(maxCount))
		{
			if (last > DateTime.MinValue && a.Subtract(last) > minSpacing)
			{
				TimeSpan diff = a.Subtract(last);
				int i = LogBucket(diff, minSpacing, v);
				if (i < counts.Length)
					counts[i]++;
			}
			last = a;
		}

		return counts;
	}

	int LogBucket(TimeSpan diff, TimeSpan minSpacing, double v)
	{
		// Log base v of diff/minSpacing, truncated toward zero by the int cast.
		return (int)Math.Log(diff.Ticks / (double)minSpacing.Ticks, v);
	}

	/// <summary>
	/// Keeps the maxCount highest-scoring periods from a geometric scan. Equal scores are nudged by
	/// 1e-12 so SortedList keys stay unique, and the lowest key is evicted whenever the list
	/// exceeds maxCount.
	/// </summary>
	private SortedList<double, TimeSpan> BuildScaledCandidates(TimeSpan minPossibleTimeout, TimeSpan maxPossibleTimeout, int minAllowedBucketSize, SortedSet<DateTime> timestamps, double v, int maxCount)
	{
		SortedList<double, TimeSpan> r = new SortedList<double, TimeSpan>();
		HashSet<long> scratch = new HashSet<long>();
		for (long diff = maxPossibleTimeout.Ticks; diff >= minPossibleTimeout.Ticks; diff = (long)(diff * v))
		{
			double score = ComputeBinEntropy(timestamps, diff, minAllowedBucketSize, scratch);
			while (r.ContainsKey(score))
				score += 1e-12;
			r.Add(score, new TimeSpan(diff));

			while (r.Count > maxCount)
				r.RemoveAt(0);
		}
		return r;
	}

	private double ComputeEntropy(IEnumerable<DateTime> timestamps, long maxTicks)
	{
		HashSet<long> tickCounts = new HashSet<long>();
		return 100 * ComputeBinEntropy(timestamps, maxTicks, 512, tickCounts);
	}

	/// <summary>
	/// Folds the first 100 times into modulus phase bins over a cycle maxTicks long, counting each
	/// distinct fine slot once. It then sums n ln n over adjacent bin pairs, wrapping at the end,
	/// and normalises by the slot count; times that align with the period pile into few bins and
	/// raise the value. A zero period, fewer than two times or zero bins give 0.
	/// </summary>
	private double ComputeBinEntropy(IEnumerable<DateTime> timestamps, long maxTicks, int modulus, HashSet<long> ticksWithAPacket)
	{
		const int maxCount = 100;
		List<DateTime> dt = timestamps.Take(maxCount).ToList();
		if (maxTicks == 0 || dt.Count < 2 || modulus == 0)
			return 0;
		int[] byteCounts = new int[modulus];
		ticksWithAPacket.Clear();
		foreach (var a in dt)
		{
			// Slot index of the time within the whole span; the modulo below gives its phase. With
			// modulus 512 and a 60s period, a time 90s after the first gives slot 768, which is
			// bin 256.
			long hversion = a.Subtract(dt.First()).Ticks * modulus / maxTicks;
			if (!ticksWithAPacket.Contains(hversion))
			{
				byteCounts[hversion % modulus]++;
				ticksWithAPacket.Add(hversion);
			}
		}

		double pairs = 0;
		for (int i = 0; i < modulus; i++)
		{
			int pair = byteCounts[i] + byteCounts[(i + 1) % modulus];
			if (pair > 0)
				pairs += pair * Math.Log(pair);
		}
		return pairs / (2 * (ticksWithAPacket.Count + 1) * Math.Log(ticksWithAPacket.Count + 1));
	}

	/// <summary>
	/// Binary-searches the ascending timestamps[iLo..iHi] for the time closest to timestamps[i]
	/// minus the interval. The starting distance is the interval itself and only a strictly closer
	/// time replaces it, so with no better match the result is i with that distance.
	/// </summary>
	Tuple<int, TimeSpan> FindNearestIndex(DateTime[] timestamps, int i, TimeSpan previousInterval, int iLo, int iHi)
	{
		DateTime yValue = timestamps[i].Subtract(previousInterval);
		TimeSpan distanceClosest = previousInterval.Duration();
		int r = i;
		while (iLo <= iHi)
		{
			int mid = (iLo + iHi) / 2;

			TimeSpan distance;
			if (timestamps[mid] > yValue)
			{
				distance = timestamps[mid].Subtract(yValue);
				iHi = mid - 1;
			}
			else
			{
				distance = yValue.Subtract(timestamps[mid]);
				iLo = mid + 1;
			}

			if (distance < distanceClosest)
			{
				r = mid;
				distanceClosest = distance;
			}
		}
		return new Tuple<int, TimeSpan>(r, distanceClosest);
	}

	/// <summary>
	/// Examines each time more than MinGap after the last one examined and finds how far its
	/// nearest earlier time is from exactly one period back. Each search starts at the previous
	/// match, which relies on the times being sorted. Returns a miss measure together with the
	/// spans of matches closer than the period.
	/// </summary>
	private Tuple<long, List<TimeSpan>> MeasurePeriodMisses(DateTime[] timestamps, TimeSpan minPositive, bool computeInconsistency)
	{
		minPositive = minPositive.Duration();
		List<TimeSpan> missedPoints = new List<TimeSpan>();

		int nextCandidateIndex = 0;
		Tuple<int, TimeSpan> closest;
		long length = 0;
		double miss = 1;
		// Each miss is offset by period/4096 + 1 ticks before being multiplied in, so a zero miss
		// does not zero the product; a 60s period adds 146485 ticks. The loop stops once the
		// product would overflow to infinity.
		long reciprocalMiss = (minPositive.Ticks >> 12) + 1;
		DateTime earliestImplausibleNextInitiation = DateTime.MinValue;
		int terms = 0;
		for (var j = 1; j < timestamps.Length; j++)
		{
			if (timestamps[j] > earliestImplausibleNextInitiation.Add(MinGap))
			{
				earliestImplausibleNextInitiation = timestamps[j];
				closest = FindNearestIndex(timestamps, j, minPositive, nextCandidateIndex, j - 1);
				nextCandidateIndex = closest.Item1;
				length += closest.Item2.Ticks;

				double miss2 = miss * (closest.Item2.Ticks + reciprocalMiss);
				if (double.IsInfinity(miss2))
					break;
				miss = miss2;
				terms++;

				if (nextCandidateIndex != j && closest.Item2 < minPositive)
					missedPoints.Add(timestamps[j].Subtract(timestamps[nextCandidateIndex]));
			}
		}
		// When no time was examined, the period itself is returned as the miss.
		if (terms == 0)
			return new Tuple<long, List<TimeSpan>>(minPositive.Ticks, missedPoints);

		if (computeInconsistency) {
			// Geometric mean of the misses.
			return new Tuple<long, List<TimeSpan>>((long)Math.Pow(miss, 1.0 / terms), missedPoints);
		}
		else
			return new Tuple<long, List<TimeSpan>>(length / terms, missedPoints);
	}

	internal TimeSpan GetInitialRttAverage()
	{
		List<TimeSpan> r = new List<TimeSpan>();
		foreach (IFlowListener p in flows)
			r.Add(p.InitialRoundTripTime);
		// Averages the per-flow initial round-trip times within 70% of their median.
		return GeneralUtils.GetTrimmedAverage(r, 0.7);
	}
}
