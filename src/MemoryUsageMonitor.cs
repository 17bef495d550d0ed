/*
 * Reports the share of physical memory in use from one process-wide instance, caching the
 * machine's readings so repeated queries within the refresh interval reuse them.
 */
using System;
using Microsoft.VisualBasic.Devices;

public sealed class MemoryUsageMonitor {
  private static MemoryUsageMonitor instance;
  private ComputerInfo computerInfo;
  private DateTime lastRefresh;
  private TimeSpan refreshInterval;
  private long managedMemory;
  private bool is64Bit;
  private ulong totalPhysicalMemory;
  private ulong availablePhysicalMemory;
  private readonly object syncRoot = new object();
  
  private MemoryUsageMonitor() {
    this.computerInfo = new ComputerInfo();
    this.lastRefresh = DateTime.MinValue;
    // 2,000,000 ticks of 100 ns is 0.2 seconds; with lastRefresh at DateTime.MinValue the first
    // query reads at once.
    this.refreshInterval = new TimeSpan(2000000);
    this.is64Bit = GeneralUtils.Is64BitProcess();
  }
  
  public static MemoryUsageMonitor Instance() {
    if(instance == null) {
      // Racing threads may each build a monitor, but CompareExchange keeps only the first one
      // stored, so every caller gets that one.
      System.Threading.Interlocked.CompareExchange(ref instance, new MemoryUsageMonitor(), null);
    }
    return instance;
  }
  
  public TimeSpan RefreshInterval() {
    return this.refreshInterval;
  }
  
  public void RefreshInterval(TimeSpan interval) {
    this.refreshInterval = interval;
  }
  
  private ulong GetTotalMemory() {
    this.Refresh();
    return this.totalPhysicalMemory;
  }
  
  private ulong GetAvailableMemory() {
    this.Refresh();
    return this.availablePhysicalMemory;
  }
  
  private long GetUsedMemory() {
    this.Refresh();
    // Takes the larger of the physical memory in use and the managed heap size.
    return Math.Max((long)(this.totalPhysicalMemory - this.availablePhysicalMemory), this.managedMemory);
  }
  
  public double GetUsagePercent() {
    // For example, 8 GiB total and 6 GiB available give 2 GiB used and 25 percent, unless the
    // managed heap reports more.
    return 100d * this.GetUsedMemory() / this.GetTotalMemory();
  }
  
  private void Refresh() {
    lock (this.syncRoot) {
      if(this.lastRefresh.Add(this.refreshInterval) < DateTime.Now) {
        this.totalPhysicalMemory = this.computerInfo.TotalPhysicalMemory;
        this.availablePhysicalMemory = this.computerInfo.AvailablePhysicalMemory;
        this.managedMemory = GC.GetTotalMemory(false);
        this.lastRefresh = DateTime.Now;
      }
    }
  }
}
