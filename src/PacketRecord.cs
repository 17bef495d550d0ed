/*
 * Wraps one parsed frame with its capture record and derives its flow identity once, in the
 * constructor; the getters return what it stored, while the endpoints and the UTC timestamp are
 * computed on each access. When the frame has no IP layer, the five-tuple stays null and the
 * payload offset and length stay 0.
 */
using System;

public sealed class PacketRecord: IEndPointSource {
  private PacketParser.Frame frame;
  private CaptureRecord captureRecord;
  private FlowUtils.FiveTuple fiveTuple;
  private PacketParser.Packets.ITransportLayerPacket transportLayerPacket;
  private PacketParser.Packets.IIPPacket ipPacket;
  private int byteCount;
  private int payloadOffset;
  private Nullable<ushort> vlanId;
  
  /// <summary>
  /// Takes the innermost IP layer before the first transport layer (TCP, UDP or SCTP) and that
  /// transport layer. The payload is what the transport layer carries, or the IP layer when there
  /// is none: it starts at GetPayloadOffset() in the frame's data and is ByteCount bytes long. A VLAN
  /// tag before the IP layer gives the VLAN id (GetVlanId()).
  /// </summary>
  public PacketRecord(CaptureRecord captureRecord, PacketParser.Frame frame) {
    this.captureRecord = captureRecord;
    this.frame = frame;
    System.Collections.Generic.List<PacketParser.Packets.AbstractPacket> layers = new System.Collections.Generic.List<PacketParser.Packets.AbstractPacket>(frame.PacketList);
    int carrier = -1;
    // The loop ends at the first transport layer after an IP layer, so IP layers nested inside it
    // are ignored, while each earlier IP layer replaces the one before.
    for(int i = 0; i < layers.Count && this.transportLayerPacket == null; i++) {
      if(layers[i] is PacketParser.Packets.IIPPacket) {
        this.ipPacket = (PacketParser.Packets.IIPPacket)layers[i];
        carrier = i;
      } else if(layers[i] is PacketParser.Packets.ITransportLayerPacket && this.ipPacket != null) {
        this.transportLayerPacket = (PacketParser.Packets.ITransportLayerPacket)layers[i];
        carrier = i;
      } else if(layers[i] is PacketParser.Packets.VlanTagPacket && this.ipPacket == null) {
        this.SetVlanId(((PacketParser.Packets.VlanTagPacket)layers[i]).VlanId);
      }
    }
    if(carrier >= 0) {
      // The payload starts where the layer after the carrier starts, or at the carrier's end when
      // nothing follows: a TCP carrier ending at 99 followed by a layer starting at 54 gives
      // offset 54 and ByteCount 45; with nothing after it, ByteCount is 0.
      this.payloadOffset = carrier + 1 < layers.Count ? layers[carrier + 1].PacketStartIndex : layers[carrier].PacketEndIndex;
      this.byteCount = layers[carrier].PacketEndIndex - this.payloadOffset;
      // The VLAN id is part of the five-tuple, so the same endpoints on two VLANs form different
      // flows.
      this.fiveTuple = new FlowUtils.FiveTuple(this.SourceEndPoint, this.DestinationEndPoint, this.transportLayerPacket != null ? this.transportLayerPacket.Protocol : this.ipPacket.NextRFC1700Protocol, this.vlanId);
    }
  }
  
  public PacketParser.Frame GetFrame() {
    return this.frame;
  }
  
  public CaptureRecord GetCaptureRecord() {
    return this.captureRecord;
  }
  
  public FlowUtils.FiveTuple FiveTuple {
    get {
      return this.fiveTuple;
    }
  }
  
  public PacketParser.Packets.IIPPacket GetIpPacket() {
    return this.ipPacket;
  }
  
  public PacketParser.Packets.ITransportLayerPacket TransportLayerPacket {
    get {
      return this.transportLayerPacket;
    }
  }
  
  public int ByteCount {
    get {
      return this.byteCount;
    }
  }
  
  public int GetPayloadOffset() {
    return this.payloadOffset;
  }
  
  public DateTime TimestampUtc {
    get {
      // ToUniversalTime leaves a UTC timestamp as it is and treats other kinds as local time.
      return this.frame.Timestamp.ToUniversalTime();
    }
  }
  
  public Nullable<ushort> GetVlanId() {
    return this.vlanId;
  }
  
  private void SetVlanId(Nullable<ushort> vlanId) {
    this.vlanId = vlanId;
  }
  
  public FlowUtils.FiveTuple GetFiveTuple() {
    return this.fiveTuple;
  }
  
  public System.Net.IPEndPoint GetSourceEndPoint() {
    return this.SourceEndPoint;
  }
  
  public PacketParser.Packets.ITransportLayerPacket GetTransportPacket() {
    return this.transportLayerPacket;
  }
  
  public int GetPayloadLength() {
    return this.byteCount;
  }
  
  public DateTime GetTimestamp() {
    return this.TimestampUtc;
  }
  
  public System.Net.IPEndPoint SourceEndPoint {
    get {
      if(this.ipPacket != null) {
        if(this.transportLayerPacket != null) {
          return new System.Net.IPEndPoint(this.ipPacket.SourceIPAddress, (int)this.transportLayerPacket.SourcePort);
        } else {
          // Without a transport layer the IP next-protocol number takes the port's place, e.g. 1
          // for ICMP.
          return new System.Net.IPEndPoint(this.ipPacket.SourceIPAddress, (int)this.ipPacket.NextRFC1700Protocol);
        }
      }
      return null;
    }
  }
  
  public System.Net.IPEndPoint DestinationEndPoint {
    get {
      if(this.ipPacket != null) {
        if(this.transportLayerPacket != null) {
          return new System.Net.IPEndPoint(this.ipPacket.DestinationIPAddress, (int)this.transportLayerPacket.DestinationPort);
        } else {
          return new System.Net.IPEndPoint(this.ipPacket.DestinationIPAddress, (int)this.ipPacket.NextRFC1700Protocol);
        }
      }
      return null;
    }
  }
}
