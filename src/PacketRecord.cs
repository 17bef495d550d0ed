using System;

/// <summary>
/// One captured frame with its parsed layers. The IP layer, transport layer and FiveTuple can each
/// be null.
/// </summary>
public sealed class PacketRecord: IEndPointSource {
  private PacketParser.Frame frame;
  private CaptureRecord session;
  private FlowUtils.FiveTuple fiveTuple;
  private PacketParser.Packets.ITransportLayerPacket transportLayerPacket;
  private PacketParser.Packets.IIPPacket ipPacket;
  private int byteCount;
  private int sequence;
  private Nullable<ushort> port;
  
  public PacketParser.Frame GetFrame() {
    return this.frame;
  }
  
  public CaptureRecord GetSession() {
    return this.session;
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
  
  public int GetSequence() {
    return this.sequence;
  }
  
  /// <summary>
  /// Converted on every read. ToUniversalTime treats an Unspecified-kind timestamp as local time.
  /// </summary>
  public DateTime TimestampUtc {
    get {
      return this.frame.Timestamp.ToUniversalTime();
    }
  }
  
  public Nullable<ushort> GetPort() {
    return this.port;
  }
  
  private void SetPort(Nullable<ushort> port) {
    this.port = port;
  }
  
  /// <summary>
  /// Null without an IP layer. Without a transport layer, the IP next-protocol number fills the
  /// port slot, so the port is not a real port.
  /// </summary>
  public System.Net.IPEndPoint SourceEndPoint {
    get {
      if(this.ipPacket != null) {
        if(this.transportLayerPacket != null) {
          return new System.Net.IPEndPoint(this.ipPacket.SourceIPAddress, (int)this.transportLayerPacket.SourcePort);
        } else {
          return new System.Net.IPEndPoint(this.ipPacket.SourceIPAddress, (int)this.ipPacket.NextRFC1700Protocol);
        }
      }
      return null;
    }
  }
  
  /// <summary>
  /// Same rule as SourceEndPoint, using the destination address and port.
  /// </summary>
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
