/*
 * Classifies one conversation by building a ConnectionInfo profile from its first maxFrames
 * non-empty packets and picking the known profile with the lowest divergence from it. AddFrame
 * labels each packet's direction against the initiating endpoint and feeds it, with the transport,
 * to the profile; when the limit is reached it finishes the profile and calls Complete. Complete
 * caches the best match in result and drops the profile. After that, AddFrame ignores packets and
 * GetBestMatch returns the cached tuple.
 */
using System;
using System.Collections.Generic;

internal sealed class FlowClassifier : IFrameSink
{
	internal FlowClassifier(ConversationFlow conversation, int maxFrames, ICollection<IIndexSource> indexSources, ICollection<ConnectionInfo> knownProfiles)
	{
		this.conversation = conversation;
		this.knownProfiles = knownProfiles;
		this.indexSources = indexSources;
		List<string> sourceNames = new List<string>();
		foreach (IIndexSource indexSource in indexSources)
		{
			sourceNames.Add(indexSource.GetName());
		}
		this.profile = new ConnectionInfo(conversation.FiveTuple.ToString(), sourceNames, false);
		PacketParser.Packets.IPv4Packet.RFC1700Protocols protocol = conversation.FiveTuple.Protocol;
		// Any protocol other than UDP or SCTP is treated as TCP.
		this.transport = protocol == PacketParser.Packets.IPv4Packet.RFC1700Protocols.UDP ? ConnectionInfo.TransportProtocol.UDP : protocol == PacketParser.Packets.IPv4Packet.RFC1700Protocols.SCTP ? ConnectionInfo.TransportProtocol.SCTP : ConnectionInfo.TransportProtocol.TCP;
		this.maxFrames = maxFrames;
		this.frameCount = 0;
		this.result = null;
	}

	public ICollection<IIndexSource> GetIndexSources()
	{
		return this.indexSources;
	}

	public ICollection<ConnectionInfo> GetKnownProfiles()
	{
		return this.knownProfiles;
	}

	public void AddFrame(PacketRecord packet)
	{
		// After Complete, or once the limit is reached, further packets are ignored.
		if (packet.ByteCount > 0 && this.frameCount < this.maxFrames && this.profile != null)
		{
			Codec.FlowDirection direction;
			// Without a known initiator every packet is Unknown; otherwise only packets from the
			// initiator count as client to server.
			if (this.conversation.InitiatingEndPoint == null)
			{
				direction = Codec.FlowDirection.Unknown;
			}
			else if (this.conversation.FiveTuple.Equals(packet.SourceEndPoint, this.conversation.InitiatingEndPoint))
			{
				direction = Codec.FlowDirection.ClientToServer;
			}
			else
			{
				direction = Codec.FlowDirection.ServerToClient;
			}
			this.profile.AddObservation(packet.GetFrame().Data, packet.GetPayloadOffset(), packet.ByteCount, this.frameCount, direction, this.transport, this.indexSources);
			this.frameCount++;
			if (this.frameCount == this.maxFrames)
			{
				this.profile.Finish();
				this.Complete();
			}
		}
	}

	public void Complete()
	{
		// The match must be computed before the profile is cleared, because GetBestMatch reads the
		// profile. With no frames seen it yields null, which leaves result null while the profile
		// is still dropped.
		this.result = this.GetBestMatch();
		this.profile = null;
	}

	public Tuple<string, double> GetPayloadState()
	{
		// Completing here does not call Finish on the profile, unlike reaching maxFrames in
		// AddFrame.
		if (this.result == null && this.frameCount > 0)
		{
			this.Complete();
		}
		return this.GetBestMatch();
	}

	public Tuple<string, double> GetBestMatch()
	{
		if (this.result != null)
		{
			return this.result;
		}
		if (this.frameCount == 0)
		{
			return null;
		}
		// Strict less-than keeps the first of equal candidates; with no known profiles the tuple
		// is (null, double.MaxValue).
		double bestDivergence = double.MaxValue;
		string bestName = null;
		foreach (ConnectionInfo candidate in this.knownProfiles)
		{
			double divergence = this.profile.GetDivergence(candidate);
			if (divergence < bestDivergence)
			{
				bestName = candidate.GetApplicationId();
				bestDivergence = divergence;
			}
		}
		return new Tuple<string, double>(bestName, bestDivergence);
	}

	private ConnectionInfo profile;

	private ConversationFlow conversation;

	private ICollection<IIndexSource> indexSources;

	private ConnectionInfo.TransportProtocol transport;

	private int maxFrames;

	private int frameCount;

	private ICollection<ConnectionInfo> knownProfiles;

	private Tuple<string, double> result;
}
