/*
 * Streams a capture file through two background tasks started by the constructor: one reads raw
 * records into a queue and holds back at 4000, the other parses each into a frame, optionally
 * records DNS results, and queues a PacketRecord, holding back at 3000. Consumers pull through
 * Dequeue, ReadNext or Frames, which restore frame-number order with a sorted buffer and drop
 * records lacking a five-tuple or outside the filter. Each queue has a has-data and a has-room
 * signal, and every wait has a timeout so the running flag and task states get rechecked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

public sealed partial class PacketPipeline: IDisposable, ITrafficCounter, IComparable<PacketPipeline> {
  private CaptureFile source;
  private IMembershipSet<FlowUtils.FiveTuple> filter;
  private ConcurrentQueue<PacketRecord> outputQueue;
  /// <summary>
  /// Pairs of an answered address with each name from the same DNS response, filled only in
  /// real-time mode.
  /// </summary>
  private readonly ConcurrentBag<Tuple<IPAddress, string>> dnsRecords;
  private Task readerTask;
  private Task processingTask;
  private List<int> results;
  private long frameCount;
  private long byteCount;
  private bool running;
  private ManualResetEventSlim dataAvailable;
  private ManualResetEventSlim spaceAvailable;
  private ManualResetEventSlim readySignal;
  private ManualResetEventSlim inputSignal;
  /// <summary>
  /// Frames that arrived ahead of nextFrameNumber, sorted by frame number, for Dequeue to release
  /// in order.
  /// </summary>
  private SortedList<long, PacketRecord> reorderBuffer;
  private long nextFrameNumber;
  /// <summary>
  /// Per destination address, the number of inspected DNS responses that carried answers.
  /// </summary>
  private readonly ConcurrentDictionary<IPAddress, long> answerCounts;
  /// <summary>
  /// Per destination address, answerless DNS responses whose result code is 2 or 3, server failure
  /// or name error in the DNS standard.
  /// </summary>
  private readonly ConcurrentDictionary<IPAddress, long> errorCounts;
  
  public PacketPipeline(CaptureFile source, IMembershipSet<FlowUtils.FiveTuple> filter, bool isRealTime): this(source, filter, null, isRealTime, false) {
  }
  
  public PacketPipeline(CaptureFile source, IMembershipSet<FlowUtils.FiveTuple> filter, SortedList<long, long> timeIndex, bool isRealTime, bool skipCheck) {
    ProcessingContext context = new ProcessingContext();
    context.timeIndex = timeIndex;
    context.skipCheck = skipCheck;
    context.isRealTime = isRealTime;
    context.owner = this;
    QueueContext queueContext = new QueueContext();
    queueContext.context = context;
    this.source = source;
    this.filter = filter;
    this.outputQueue = new ConcurrentQueue<PacketRecord>();
    this.dataAvailable = new ManualResetEventSlim(false);
    this.spaceAvailable = new ManualResetEventSlim(true);
    this.readySignal = new ManualResetEventSlim(false);
    this.inputSignal = new ManualResetEventSlim(true);
    this.dnsRecords = new ConcurrentBag<Tuple<IPAddress, string>>();
    this.answerCounts = new ConcurrentDictionary<IPAddress, long>();
    this.errorCounts = new ConcurrentDictionary<IPAddress, long>();
    this.running = true;
    this.reorderBuffer = new SortedList<long, PacketRecord>();
    this.nextFrameNumber = 1;
    queueContext.queue = new ConcurrentQueue<CaptureRecord>();
    this.results = new List<int>();
    Action reader = new Action(queueContext.ReadFrames);
    this.readerTask = Task.Factory.StartNew(reader);
    // The reader task is assigned before the processor starts, since ProcessFrames reads
    // owner.readerTask.IsCompleted at once to know whether more records can come.
    Action processor = new Action(queueContext.ProcessFrames);
    this.processingTask = Task.Factory.StartNew(processor);
  }
  
  public CaptureFile GetSource() {
    return this.source;
  }

  /// <summary>
  /// Counts every parsed frame, including those Dequeue later drops for lacking a five-tuple or
  /// failing the filter.
  /// </summary>
  public long FrameCount {
    get {
      return this.frameCount;
    }
  }
  
  public long ByteCount {
    get {
      return this.byteCount;
    }
  }
  
  public long GetCount() {
    return this.byteCount;
  }
  
  public ConcurrentBag<Tuple<IPAddress, string>> GetDnsRecords() {
    return this.dnsRecords;
  }
  
  public ConcurrentDictionary<IPAddress, long> GetAnswerAddresses() {
    return this.answerCounts;
  }
  
  public ConcurrentDictionary<IPAddress, long> GetErrorAddresses() {
    return this.errorCounts;
  }
  
  /// <summary>
  /// Each enumeration drains the shared output through Dequeue, so records taken by one enumerator
  /// or by ReadNext are not seen by another.
  /// </summary>
  public IEnumerable<PacketRecord> Frames() {
    PipelineRecordIterator iterator = new PipelineRecordIterator(-2);
    iterator.owner = this;
    return iterator;
  }
  
  public List<int> GetResults() {
    if(!this.processingTask.IsCompleted) {
      this.processingTask.Wait();
    }
    return this.results;
  }
  
  /// <summary>
  /// Walks the layers in order, keeping the last IP layer; a raw, TCP or SCTP layer ends the walk
  /// before any DNS layer, so DNS is only found where none of those comes first, as over UDP.
  /// </summary>
  private void InspectDns(PacketParser.Frame frame) {
    PacketParser.Packets.DnsPacket dnsPacket = null;
    PacketParser.Packets.IIPPacket ipPacket = null;
    foreach(PacketParser.Packets.AbstractPacket packet in frame.PacketList) {
      PacketParser.Packets.IIPPacket ip = packet as PacketParser.Packets.IIPPacket;
      if(ip != null) {
        ipPacket = ip;
      } else if(packet is PacketParser.Packets.RawPacket) {
        break;
      } else if(packet is PacketParser.Packets.TcpPacket) {
        break;
      } else if(packet is PacketParser.Packets.UdpPacket) {
      } else if(packet is PacketParser.Packets.DnsPacket) {
        dnsPacket = (PacketParser.Packets.DnsPacket)packet;
        break;
      } else if(packet is PacketParser.Packets.SctpPacket) {
        break;
      }
    }
    if(dnsPacket != null) {
      if(dnsPacket.AnswerRecords != null && dnsPacket.AnswerRecords.Length > 0) {
        // Names from every record except type 12 (PTR in the DNS standard) are joined with every
        // address: a response with two names and two addresses adds four pairs.
        SortedSet<string> names = new SortedSet<string>();
        HashSet<IPAddress> addresses = new HashSet<IPAddress>();
        foreach(PacketParser.Packets.DnsPacket.ResourceRecord record in dnsPacket.AnswerRecords) {
          if(record.Type != 12) {
            if(record.DNS != null) {
              names.Add(record.DNS);
            }
            if(record.PrimaryName != null) {
              names.Add(record.PrimaryName);
            }
            if(record.IP != null) {
              addresses.Add(record.IP);
            }
          }
        }
        foreach(IPAddress address in addresses) {
          foreach(string name in names) {
            this.dnsRecords.Add(new Tuple<IPAddress, string>(address, name));
          }
        }
        // The count goes to the IP destination, the host receiving the response; AddOrUpdate
        // stores 1 for a new address and otherwise adds one through the cached delegate.
        if((ipPacket != null ? ipPacket.DestinationIPAddress : null) != null) {
          this.GetAnswerAddresses().AddOrUpdate(ipPacket.DestinationIPAddress, 1, DelegateCache.addAnswerDelegate ?? (DelegateCache.addAnswerDelegate = new Func<IPAddress, long, long>(DelegateCache.Instance.IncrementAnswerCount)));
          return;
        }
      } else {
        // Without answers only responses are counted, and a missing Flags object counts as not a
        // response.
        if(dnsPacket.Flags?.Response ?? false) {
          if((ipPacket != null ? ipPacket.DestinationIPAddress : null) != null) {
            if(dnsPacket.Flags.ResultCode == 3 || dnsPacket.Flags.ResultCode == 2) {
              this.GetErrorAddresses().AddOrUpdate(ipPacket.DestinationIPAddress, 1, DelegateCache.addErrorDelegate ?? (DelegateCache.addErrorDelegate = new Func<IPAddress, long, long>(DelegateCache.Instance.IncrementErrorCount)));
            }
          }
        }
      }
    }
  }
  
  /// <summary>
  /// Returns the next record but puts it back at the head, so the next Dequeue or ReadNext returns
  /// it again.
  /// </summary>
  public PacketRecord ReadNext() {
    PacketRecord record = this.Dequeue();
    this.Reorder(record);
    return record;
  }
  
  /// <summary>
  /// Buffers the record under its frame number and makes that number the expected one;
  /// SortedList.Add throws if that frame number is already buffered.
  /// </summary>
  public void Reorder(PacketRecord record) {
    if(record != null) {
      this.reorderBuffer.Add(record.GetFrame().FrameNumber, record);
      this.nextFrameNumber = record.GetFrame().FrameNumber;
    }
  }
  
  public PacketRecord Dequeue() {
    // Runs until the processor has finished and both the output queue and the reorder buffer are
    // empty; the null returned then ends Frames.
    while(!this.processingTask.IsCompleted || !this.outputQueue.IsEmpty || this.reorderBuffer.Count > 0) {
      PacketRecord buffered;
      if(this.reorderBuffer.Count > 0) {
        // The lowest buffered frame goes out when due or when nothing more can arrive: with 7
        // parked and 5 expected, 5 and 6 come from the queue, then 7 is due.
        if(this.reorderBuffer.Keys[0] <= this.nextFrameNumber || (this.outputQueue.IsEmpty && this.processingTask.IsCompleted)) {
          this.nextFrameNumber = this.reorderBuffer.Keys[0];
          buffered = this.reorderBuffer[this.nextFrameNumber];
          this.reorderBuffer.Remove(this.nextFrameNumber);
          this.nextFrameNumber++;
          // Released records without a five-tuple, or not in a non-null filter, are skipped after
          // their number is consumed.
          if(buffered.FiveTuple == null || (this.filter != null && !this.filter.ContainsItem(buffered.FiveTuple))) {
            continue;
          }
          return buffered;
        }
      }
      PacketRecord queued;
      if(this.outputQueue.TryDequeue(out queued)) {
        this.spaceAvailable.Set();
        // A frame ahead of the expected one is parked, unless 3000 are already parked, in which
        // case it is handed out out of order.
        if(queued.GetFrame().FrameNumber > this.nextFrameNumber && this.reorderBuffer.Count < 3000) {
          this.reorderBuffer.Add(queued.GetFrame().FrameNumber, queued);
          continue;
        }
        this.nextFrameNumber++;
        if(queued.FiveTuple != null && (this.filter == null || this.filter.ContainsItem(queued.FiveTuple))) {
          return queued;
        }
      } else if(this.outputQueue.IsEmpty) {
        // Reset before waiting; the 500 ms timeout bounds the delay if the processor's Set came
        // just before the reset.
        this.dataAvailable.Reset();
        this.dataAvailable.Wait(500);
      }
    }
    return null;
  }
  
  public void Dispose() {
    // Clearing running and then setting every signal wakes any waiting task so it sees the stop;
    // each task gets at most 100 ms to end.
    this.running = false;
    this.readySignal.Set();
    this.inputSignal.Set();
    this.dataAvailable.Set();
    this.spaceAvailable.Set();
    this.readerTask.Wait(100);
    this.readerTask.Dispose();
    this.processingTask.Wait(100);
    this.processingTask.Dispose();
  }
  
  public int CompareTo(PacketPipeline other) {
    if(this == other) {
      return 0;
    }
    if(this.GetSource() != other.GetSource()) {
      return this.GetSource().CompareTo(other.GetSource());
    }
    return this.GetHashCode().CompareTo(other.GetHashCode());
  }
  
  [Serializable]
  private sealed partial class DelegateCache {
    public static Func<IPAddress, long, long> addAnswerDelegate;
    public static Func<IPAddress, long, long> addErrorDelegate;
    public static readonly DelegateCache Instance = new DelegateCache();
    
    public DelegateCache() {
    }
    
    public long IncrementAnswerCount(IPAddress address, long count) {
      return count + 1;
    }
    
    public long IncrementErrorCount(IPAddress address, long count) {
      return count + 1;
    }
  }
  
  /// <summary>
  /// Settings handed to the background tasks, with a link back to the pipeline whose queues and
  /// signals they share.
  /// </summary>
  private sealed class ProcessingContext {
    public SortedList<long, long> timeIndex;
    public PacketPipeline owner;
    public bool skipCheck;
    public bool isRealTime;
    public Action<CaptureRecord> onFrame;
    
    public ProcessingContext() {
    }
  }
  
  private sealed partial class QueueContext {
    public ConcurrentQueue<CaptureRecord> queue;
    public ProcessingContext context;
    
    public QueueContext() {
    }
    
    /// <summary>
    /// Reads the file's records (all of them, or those of the time index's ranges) into the raw
    /// queue, holding back while 4000 records wait there.
    /// </summary>
    public void ReadFrames() {
      PacketPipeline owner = this.context.owner;
      // With a time index only its ranges are read; otherwise every frame is.
      IEnumerable<CaptureRecord> records = this.context.timeIndex == null ? owner.source.ReadAllFrames() : owner.source.ReadRanges(this.context.timeIndex);
      foreach(CaptureRecord record in records) {
        // ProcessFrames sets inputSignal after each dequeue, and the 100 ms wait rechecks running
        // even if no Set comes.
        while(owner.running && this.queue.Count >= 4000) {
          owner.inputSignal.Reset();
          owner.inputSignal.Wait(100);
        }
        if(!owner.running) {
          break;
        }
        this.queue.Enqueue(record);
        owner.readySignal.Set();
      }
    }
    
    /// <summary>
    /// Parses each raw record into a frame and queues its PacketRecord, with DNS inspected when
    /// asked, until the reader is done and its queue is empty. Holds back while 3000 records wait
    /// in the output queue.
    /// </summary>
    public void ProcessFrames() {
      PacketPipeline owner = this.context.owner;
      // Continues while the reader may still add records or some remain, so records queued before
      // the reader ended are still parsed.
      while(owner.running && (!owner.readerTask.IsCompleted || !this.queue.IsEmpty)) {
        CaptureRecord record;
        // Reset then wait: a Set landing between the failed TryDequeue and the Reset is lost, and
        // the 100 ms timeout bounds that delay.
        if(!this.queue.TryDequeue(out record)) {
          owner.readySignal.Reset();
          owner.readySignal.Wait(100);
          continue;
        }
        owner.inputSignal.Set();
        RecordHeader header = record.GetHeader();
        PacketParser.Frame frame = new PacketParser.Frame(header.GetTimestamp(), record.GetPayload(), PacketParser.PacketFactory.GetPacketType(header.GetSource().GetDataLinkType()), header.GetFrameNumber(), false, true);
        if(this.context.isRealTime) {
          owner.InspectDns(frame);
        }
        while(owner.running && owner.outputQueue.Count >= 3000) {
          owner.spaceAvailable.Reset();
          owner.spaceAvailable.Wait(100);
        }
        owner.outputQueue.Enqueue(new PacketRecord(record, frame));
        Interlocked.Increment(ref owner.frameCount);
        Interlocked.Add(ref owner.byteCount, record.GetPayload().Length);
        owner.dataAvailable.Set();
      }
      // Wakes a consumer waiting in Dequeue once no more records will be queued, so it rechecks
      // the end condition.
      owner.dataAvailable.Set();
    }
  }
  
  private sealed class PipelineRecordIterator : IEnumerable<PacketRecord> {
    public PacketPipeline owner;
    
    public PipelineRecordIterator(int state) {
    }
    
    public IEnumerator<PacketRecord> GetEnumerator() {
      PacketRecord record;
      while((record = this.owner.Dequeue()) != null) {
        yield return record;
      }
    }
    
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return this.GetEnumerator();
    }
  }
}
