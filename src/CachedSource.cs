/*
 * Holds either a set of index sources and known connections or a fixed progress tuple, and serves
 * them to frame-sink callers through explicit forwarding members. Added frames and Close are
 * ignored. Best-match and payload-state queries both return the same progress tuple, which is null
 * on the shared instance.
 */
using System;
using System.Collections.Generic;

internal sealed class CachedSource: IFrameSink {
  private static CachedSource instance;
  private ICollection<IIndexSource> indexSources;
  private ICollection<ConnectionInfo> connections;
  private readonly Tuple<string, double> progress;
  
  private CachedSource(ICollection<IIndexSource> indexSources, ICollection<ConnectionInfo> connections) {
    this.indexSources = indexSources;
    this.connections = connections;
    this.progress = null;
  }
  
  internal CachedSource(string label, double value): this(new Tuple<string, double>(label, value)) {
  }
  
  /// <summary>
  /// Progress-only instances leave both collections null.
  /// </summary>
  internal CachedSource(Tuple<string, double> progress) {
    this.progress = progress;
  }
  
  public ICollection<IIndexSource> IndexSources {
    get {
      return indexSources;
    }
  }
  
  public ICollection<ConnectionInfo> Connections {
    get {
      return connections;
    }
  }
  
  /// <summary>
  /// The first call builds the shared instance from its arguments; every later call returns that
  /// instance and ignores the arguments it is given.
  /// </summary>
  internal static CachedSource GetInstance(ICollection<IIndexSource> indexSources, ICollection<ConnectionInfo> connections) {
    if(instance == null) {
      instance = new CachedSource(indexSources, connections);
    }
    return instance;
  }
  
  public void Add(PacketRecord record) {
  }
  
  public void Close() {
  }
  
  public Tuple<string, double> GetProgress() {
    return this.progress;
  }
  
  void IFrameSink.AddFrame(PacketRecord record) { Add(record); }
  ICollection<IIndexSource> IFrameSink.GetIndexSources() { return IndexSources; }
  ICollection<ConnectionInfo> IFrameSink.GetKnownProfiles() { return Connections; }
  Tuple<string, double> IFrameSink.GetBestMatch() { return GetProgress(); }
  Tuple<string, double> IFrameSink.GetPayloadState() { return GetProgress(); }
  void IFrameSink.Complete() { Close(); }
}
