/*
 * Opens packet capture files and writes new ones built from selected flows. OpenFile finds the
 * file type from its first four bytes. Remote, gzip, encrypted and ETL inputs are first turned
 * into a local temporary file, which is then opened recursively. Opened files are shared through a
 * static table keyed by full path. OpenFromFlows and BuildFromFlows merge each flow's record
 * offsets into ranges for each file, stream the matching records through pipelines, write them
 * with WritePcap and reopen the result. ReadRanges is the one read path for records: it adds the
 * bytes it consumes to length and records corrupt regions in skippedRanges.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using FlowUtils;
using SharedUtils.Pcap;
using PacketParser;
using System.Net;

public abstract partial class CaptureFile : IComparable<CaptureFile> {
	/// <summary>
	/// Order number handed in by the caller. A cached instance takes the new number each time it is
	/// reopened.
	/// </summary>
	private int fileNumber = 0;
	private FileInfo fileInfo;
	/// <summary>
	/// Grows by the bytes ReadRanges consumes, skipped bytes included. OpenFile resets it to 0 when
	/// it returns a cached instance.
	/// </summary>
	protected long length = 0;
	protected string contentHash = null;
	/// <summary>
	/// Maps the start offset of each corrupt region to its length in bytes.
	/// </summary>
	protected SortedList<long, long> skippedRanges;
	private DateTime startTime;
	private DateTime endTime;
	/// <summary>
	/// Each conversion branch writes a temporary file, adds it to tempFiles so ClearCache can
	/// delete it, and calls itself on that file with no status callback. The recursion ends once a
	/// pcap or pcap-ng signature is found. Any unrecognised content throws InvalidDataException.
	/// </summary>
	public static CaptureFile OpenFile(string path, int fileNumber, Action<string> statusCallback) {
		// A string that is also an existing local path is opened as a file, not downloaded.
		if(Uri.IsWellFormedUriString(path, UriKind.RelativeOrAbsolute) && !File.Exists(path)) {
			//have path to a remote file
			string localPath = null;
			using(WebClient client = new WebClient()) {
				Uri uri = new Uri(path);
				if(statusCallback != null) { statusCallback(StringTable.Get(-1748554006) + path); }
				//get file
				using(Stream remoteStream = client.OpenRead(path)) {
					//try to find name from header
					string fileName = client.ResponseHeaders[StringTable.Get(-1748553991)];
					string extension = null;
					if(fileName != null && fileName.Contains(StringTable.Get(-1748554017))) {
						// Cuts off everything before a point 9 characters past the marker's start,
						// then strips quotes, separators and characters not allowed in file names.
						fileName = fileName.Substring((fileName.IndexOf(StringTable.Get(-1748554017))) + 9); //remove up to filename attribute
						fileName = fileName.Trim(new char[] { '"', '\'', ' ', '\t', ';' }).Trim(Path.GetInvalidFileNameChars());
						extension = Path.GetExtension(fileName);
						fileName = Path.GetFileNameWithoutExtension(fileName);
					} else fileName = null;
					//try to find name from request
					if(fileName == null || fileName.Length < 2) {
						// Names shorter than 2 characters are rejected, so the URL path is tried
						// next, then a name built from the URL's hash code.
						fileName = Path.GetFileNameWithoutExtension(uri.LocalPath);
						extension = Path.GetExtension(uri.LocalPath);
						//try to find name from hash of request
						if(fileName == null || fileName.Length < 2)
							fileName = StringTable.Get(-1748554193) + uri.OriginalString.GetHashCode().ToString(StringTable.Get(-1748541831));
					}
					//unify file extension
					if(extension == null || (!extension.Contains(StringTable.Get(-1748554190)) && !extension.Contains(StringTable.Get(-1748554184))))
						extension = StringTable.Get(-1748541874);
					localPath = Path.GetTempPath() + Path.DirectorySeparatorChar + fileName + extension;
					// Tries up to 99 numbered names. If all of them exist, the last one tried is
					// overwritten, because the stream below uses FileMode.Create.
					for(int i = 1; i < 100 && File.Exists(localPath); i++)
						localPath = Path.GetTempPath() + Path.DirectorySeparatorChar + fileName + StringTable.Get(-1748543901) + i + StringTable.Get(-1748537584) + extension;
					//create local copy
					using(FileStream localStream = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.Read)) {
						remoteStream.CopyTo(localStream);
						localStream.Close();
					}
				}
			} //finish up
			if(localPath != null) tempFiles.Add(localPath);
			return OpenFile(localPath, fileNumber, null);
		}
		else if(path != null && path.Length > 0 && openFiles.ContainsKey(Path.GetFullPath(path))) {
			CaptureFile file = openFiles[Path.GetFullPath(path)];
			file.SetLength(0);
			file.SetFileNumber(fileNumber);
			return file;
		}
		else {
			path = Path.GetFullPath(path);
			uint magic;
			uint reversedMagic;
			//retrieve file
			using(FileStream headerStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
				// An empty file gives null instead of an exception.
				if(headerStream.Length == 0) {
					return null;
				}
				try {
					byte[] header = ReadBytes(headerStream, 4);
					// The header is read in both byte orders, so legacy pcap is recognised
					// whichever byte order wrote it.
					magic = GeneralUtils.ReadUInt32(header, 0, false);
					reversedMagic = GeneralUtils.ReadUInt32(header, 0, true);
				} catch(Exception ex) { throw new InvalidDataException(StringTable.Get(-1748554226), ex); }
			}

			//identify file type
			if(0xA1B2C3D4u == reversedMagic || 0xA1B2C3D4u == magic) {
				//legacy pcap file
				CaptureFile file = new PcapFile(path, fileNumber);
				openFiles.TryAdd(path, file);
				return file;
			}
			else if(0x0A0D0D0Au == magic) {
				//file seems to be at least pcap-ng
				try { CaptureFile file = new PcapNgFile(path, fileNumber); openFiles.TryAdd(path, file); return file; }
				catch(IndexOutOfRangeException ex) { throw new InvalidDataException(StringTable.Get(-1748554131), ex); }
			}
			else if((magic >> 16) == 0x1F8Bu) {
				string fileName = new FileInfo(path).Name;
				if(statusCallback != null) statusCallback(StringTable.Get(-1748554161) + fileName);
				string[] extensions = new string[] { StringTable.Get(-1748554152), StringTable.Get(-1748541874), StringTable.Get(-1748557394), StringTable.Get(-1748557387) };
				// Each known extension is checked once, in list order, so stacked extensions are
				// removed only when they appear in that order.
				for(int i = 0; i < extensions.Length; ++i) {
					string extension = extensions[i];
					if(fileName.EndsWith(extension, StringComparison.CurrentCultureIgnoreCase)) fileName = fileName.Substring(0, fileName.Length - extension.Length);
				}//remove common file extension
				string tempPath = Path.GetTempPath() + fileName;  //use temporary copy of uncompressed file
				// Strips three characters when the path still ends with the first extension in the
				// list.
				if(tempPath.EndsWith(StringTable.Get(-1748554152))) tempPath = tempPath.Substring(0, tempPath.Length - 3);
				if(!tempPath.Contains(StringTable.Get(-1748554190))) tempPath += StringTable.Get(-1748541874);
				string baseName = Path.GetFileNameWithoutExtension(tempPath);
				string tempExtension = Path.GetExtension(tempPath);
				for(int i = 1; i < 100 && File.Exists(tempPath); i++) tempPath = Path.GetTempPath() + baseName + StringTable.Get(-1748543901) + i.ToString() + StringTable.Get(-1748537584) + tempExtension; //if already have a conflicting file, create a new, unused path
				using(FileStream compressedStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 262144, FileOptions.SequentialScan))
				using(GZipStream gzipStream = new GZipStream(compressedStream, CompressionMode.Decompress, false))
				using(FileStream output = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.Read))
				{ gzipStream.CopyTo(output); tempFiles.Add(tempPath); output.Close(); compressedStream.Close(); }
				return OpenFile(tempPath, fileNumber, null);
			}
			else if(path.EndsWith(StringTable.Get(-1748557384)) && Regex.IsMatch(Path.GetFileName(path), StringTable.Get(-1748557425))) {
				string tempPath = Path.GetTempPath() + Path.GetFileName(path) + StringTable.Get(-1748541874);  //use temporary copy of decrypted file
				// The key is the first regex group captured from the file name. A name that
				// matches but holds no valid unsigned number makes ulong.Parse throw.
				ulong key = ulong.Parse(Regex.Match(Path.GetFileName(path), StringTable.Get(-1748557425)).Groups[1].Value);
				using(FileStream encryptedStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
				using(CryptoStream cryptoStream = NetworkHelper.OpenEncryptedStream(encryptedStream, false, key))
				using(FileStream output = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.Read))
				{ cryptoStream.CopyTo(output); tempFiles.Add(tempPath); output.Close(); }
				return OpenFile(tempPath, fileNumber, null);
			}
			else if(path.EndsWith(StringTable.Get(-1748557415))) {
				string fileName = Path.GetFileNameWithoutExtension(path) + StringTable.Get(-1748541874);
				string tempPath = Path.GetTempPath() + Path.DirectorySeparatorChar + fileName;
				// The converter receives the path by ref and may change it. The path it leaves
				// there is the one reopened.
				PcapNgFile.ConvertEtlToPcap(path, ref tempPath);
				return OpenFile(tempPath, fileNumber, null);
			}
			else throw new InvalidDataException(StringTable.Get(-1748554226));
		}
	}

	/// <summary>
	/// Deletes every temporary file created so far and ignores files that cannot be deleted, for
	/// example ones still open. The open-file table is cleared too, so later OpenFile calls parse
	/// files again.
	/// </summary>
	public static void ClearCache() {
		lock(popularityCache) popularityCache.Clear();
		foreach(string tempFile in tempFiles) {
			try { File.Delete(tempFile); }
			catch { }
		}
		openFiles.Clear();
	}

	/// <summary>
	/// The name is the longest common prefix of the source file names plus the XOR of the flows'
	/// five-tuple hash codes. XOR does not depend on order, so the same set of flows gives the same
	/// id. A tuple that appears twice cancels itself out.
	/// </summary>
	private static string BuildCacheFileName(IEnumerable<IFlowListener> flows, bool avoidExisting) {
		SortedSet<string> fileNames = new SortedSet<string>();
		int hash = 0;
		foreach(IFlowListener flow in flows) {
			foreach(CaptureFile file in flow.GetFileRanges().Keys) if(!fileNames.Contains(file.GetFile().Name)) fileNames.Add(file.GetFile().Name);
			hash ^= flow.FiveTuple.GetHashCode();
		}
		string name = GeneralUtils.GetCommonPrefix(fileNames);
		foreach(string extension in new string[] { StringTable.Get(-1748557332), StringTable.Get(-1748554190), StringTable.Get(-1748557325), StringTable.Get(-1748557319), StringTable.Get(-1748549411), StringTable.Get(-1748557361), StringTable.Get(-1748557358) }) if(name.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase)) name = name.Substring(0, name.Length - extension.Length);
		{//shorten string (windows file system path may otherwise exceed system specific limit)
			int maxLength = 16;
			// Example: a common prefix of "office-network-trace" is cut to "office-network-t", and
			// any trailing '.', ' ' or '_' is then removed.
			if(name.Length > maxLength) name = name.Substring(0, maxLength);
		}
		char[] trimChars = new char[] { '.', ' ', '_' };
		name = name.TrimEnd(trimChars);
		string id = hash.ToString(StringTable.Get(-1748541831));
		if(name.Length > 0) id = StringTable.Get(-1748538791) + id;
		string cachePath = Path.GetTempPath() + name + id + StringTable.Get(-1748541874);//use temporary file
		if(avoidExisting) { //when performance is not a primary concern, ensure that files are non-overlapping
			// Also avoids a path that already has a companion file with the suffix. Gives up after
			// 99 numbered attempts.
			for(int i = 1; i < 100 && (File.Exists(cachePath) || File.Exists(cachePath + StringTable.Get(-1748557513))); i++) cachePath = Path.GetTempPath() + Path.DirectorySeparatorChar + name + id + StringTable.Get(-1748543901) + i + StringTable.Get(-1748557534);
		}
		return cachePath;
	}

	/// <summary>
	/// With no cacheFile, the path comes from BuildCacheFileName without collision avoidance, so
	/// the same flows map to the same path and can hit the cache. A cached file is returned only
	/// when its sorted (five-tuple, start time) keys match the request exactly. Otherwise the
	/// capture is built again.
	/// </summary>
	public static CaptureFile OpenFromFlows(IEnumerable<IFlowListener> flows, string cacheFile, Func<bool> isCancelled) {
		string path = cacheFile;
		if(path == null) tempFiles.Add(path = BuildCacheFileName(flows, false));
		SortedSet<Tuple<FiveTuple, DateTime>> flowKeys = new SortedSet<Tuple<FiveTuple, DateTime>>();
		foreach(IFlowListener flow in flows) flowKeys.Add(new Tuple<FiveTuple, DateTime>(flow.FiveTuple, flow.GetStartTime()));
		if(!File.Exists(path)) {
			Tuple<SortedSet<Tuple<FiveTuple, DateTime>>, CaptureFile> entry = new Tuple<SortedSet<Tuple<FiveTuple, DateTime>>, CaptureFile>(flowKeys, BuildFromFlows(flows, path, isCancelled));
			// Caching is skipped when the flow count times (cache entries + 1) reaches 102400.
			// Example: 500 flows with 200 entries gives 500 × 201 = 100500, which is cached. 600
			// flows gives 120600, which is not.
			if(entry.Item1.Count * (popularityCache.Count + 1) < 1024 * 100)
				lock(popularityCache) {
					if(popularityCache.ContainsKey(path)) popularityCache[path] = entry; else popularityCache.Add(path, entry);
				}
			return entry.Item2;
		}
		lock(popularityCache) {
			if(popularityCache.ContainsKey(path)) {
				Tuple<SortedSet<Tuple<FiveTuple, DateTime>>, CaptureFile> cached = popularityCache[path];
				if(cached.Item1.SequenceEqual(flowKeys)) return cached.Item2;
			}
		}
		Tuple<SortedSet<Tuple<FiveTuple, DateTime>>, CaptureFile> added = new Tuple<SortedSet<Tuple<FiveTuple, DateTime>>, CaptureFile>(flowKeys, BuildFromFlows(flows, cacheFile, isCancelled));
		if(added.Item1.Count * (popularityCache.Count + 1) < 1024 * 100)
			lock(popularityCache) {
				if(popularityCache.ContainsKey(path)) popularityCache[path] = added; else popularityCache.Add(path, added);
			}
		return added.Item2;
	}

	/// <summary>
	/// Each flow adds, for every file it appears in, one range from its earliest to its latest
	/// record offset. Ranges with the same start keep the larger end. Records are picked from those
	/// ranges by the five-tuple filter, one pipeline per file. The output byte order follows the
	/// greater byte volume. Returns null if cancelled.
	/// </summary>
	public static CaptureFile BuildFromFlows(IEnumerable<IFlowListener> flows, string cacheFile, Func<bool> isCancelled) {
		string path = cacheFile;
		if(path == null) tempFiles.Add(path = BuildCacheFileName(flows, true));
		SortedList<CaptureFile, SortedList<long, long>> rangesByFile = new SortedList<CaptureFile, SortedList<long, long>>();
		FilterSet<FiveTuple> filter = new FilterSet<FiveTuple>(true);
		SortedSet<PcapFrame.DataLinkTypeEnum> linkTypes = new SortedSet<PcapFrame.DataLinkTypeEnum>();
		long bigEndianBytes = 0, littleEndianBytes = 0;
		foreach(IFlowListener flow in flows) {
			filter.Add(flow.FiveTuple);
			foreach(CaptureFile file in flow.GetFileRanges().Keys) {
				PacketRangeTracker tracker = flow.GetFileRanges()[file];
				foreach(ICaptureInterface captureInterface in tracker.GetInterfaces()) {
					if(!linkTypes.Contains(captureInterface.GetDataLinkType())) linkTypes.Add(captureInterface.GetDataLinkType());
					// A flow's bytes are split evenly across its tracker's interfaces. Example:
					// 3000 bytes on two interfaces adds 1500 to each interface's byte order.
					if(captureInterface.IsLittleEndian)
						littleEndianBytes += flow.GetTotalBytes() / tracker.GetInterfaces().Count;
					else
						bigEndianBytes += flow.GetTotalBytes() / tracker.GetInterfaces().Count;
				}
				SortedList<long, long> fileRanges;
				if(!rangesByFile.ContainsKey(file)) {
					fileRanges = new SortedList<long, long>();
					rangesByFile.Add(file, fileRanges);
				} else fileRanges = rangesByFile[file];
				long start = tracker.GetEarliest().GetOffset();
				long end = tracker.GetLatest().GetOffset();
				if(fileRanges.ContainsKey(start)) {
					if(fileRanges[start] < end) fileRanges[start] = end;
				}
				else
					fileRanges.Add(start, end);
			}
		}
		bool littleEndian = false;
		// A tie, including zero bytes on both sides, selects big-endian.
		if(littleEndianBytes > bigEndianBytes) littleEndian = true;
		List<PacketPipeline> pipelines = new List<PacketPipeline>();
		foreach(CaptureFile file in rangesByFile.Keys) {
			SortedList<long, long> fileRanges = rangesByFile[file];
			pipelines.Add(new PacketPipeline(file, filter, fileRanges, false, false));
		}
		if(isCancelled != null && isCancelled())
			return null;
		return WritePcap(pipelines, path, linkTypes, littleEndian, isCancelled);
	}
	/// <summary>
	/// Interface ids are assigned 0, 1, 2 and so on, in the sorted order of the link types, and
	/// each record is written under the id of its source link type. The writer is disposed before
	/// the output is reopened through OpenFile, which can return an instance already held in the
	/// open-file table.
	/// </summary>
	private static CaptureFile WritePcap(List<PacketPipeline> pipelines, string path, SortedSet<PcapFrame.DataLinkTypeEnum> linkTypes, bool littleEndian, Func<bool> isCancelled) {
		using(IFrameWriter writer = CreateFrameWriter(ref path, linkTypes, littleEndian)) {
			Dictionary<PcapFrame.DataLinkTypeEnum, uint> interfaceIds = new Dictionary<PcapFrame.DataLinkTypeEnum, uint>();
			foreach(PcapFrame.DataLinkTypeEnum linkType in linkTypes) interfaceIds.Add(linkType, (uint)interfaceIds.Count);
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			foreach(PacketRecord record in GeneralUtils.GetOrderedRecords(pipelines, 1024, isCancelled))
			{
				// Cancellation is checked at most about every 200 ms, not once per record. A
				// cancelled write returns null, and the partial file is left on disk.
				if(isCancelled != null && stopwatch.ElapsedMilliseconds > 200)
				{
					if(isCancelled()) return null;
					stopwatch.Restart();
				}
				writer.WriteFrame(record.GetCaptureRecord().EncodeHeader(littleEndian, writer.OutputIsPcapNg, interfaceIds[record.GetCaptureRecord().GetHeader().GetSource().GetDataLinkType()]), record.GetCaptureRecord().GetPayload(), littleEndian);
			}
		}
		return OpenFile(path, 0, null);
	}

	/// <summary>
	/// A single link type gets a plain pcap writer for that type. Several link types go to the
	/// writer that takes the whole set, and it may change the path through ref.
	/// </summary>
	private static IFrameWriter CreateFrameWriter(ref string path, ISet<PcapFrame.DataLinkTypeEnum> linkTypes, bool littleEndian) {
		int bufferSize = 1024 * 1024;
		if(linkTypes.Count == 1) return new SharedUtils.Pcap.PcapFileWriter(path, linkTypes.ElementAt(0), FileMode.Create, bufferSize, littleEndian, FileAccess.Write, FileShare.Read);
		return new PcapFileWriter(ref path, FileMode.Create, bufferSize, littleEndian, linkTypes);
	}

	public static byte[] ReadBytes(FileStream stream, int count) {
		byte[] buffer = new byte[count];
		ReadFully(stream, buffer, 0, count);
		return buffer;
	}

	/// <summary>
	/// Repeats reads until count bytes arrive. The wait between tries grows by 1 ms each time, from
	/// 21 ms up to 201 ms, after which it throws. Reaching the end of a seekable stream throws
	/// IndexOutOfRangeException, which ReadRanges treats as the end of the records.
	/// </summary>
	public static int ReadFully(FileStream stream, byte[] buffer, int offset, int count) {
		int read = stream.Read(buffer, offset, count);
		int delay = 20; //ms
		while(read < count) {//retry proper amount of bytes, if stream was slow
			if(stream.CanSeek && stream.Position >= /*inclusive to detect error*/stream.Length) throw new IndexOutOfRangeException(StringTable.Get(-1748557508));
			if(delay++ > 200) throw new Exception(StringTable.Get(-1748557552));
			Thread.Sleep(delay);
			read += stream.Read(buffer, offset + read, count - read);
		}
		return read;
	}

	public int GetFileNumber() {
		return this.fileNumber;
	}

	public void SetFileNumber(int fileNumber) {
		this.fileNumber = fileNumber;
	}

	public FileInfo GetFile() {
		return this.fileInfo;
	}

	public DateTime GetStartTime() {
		return this.startTime;
	}

	public void SetStartTime(DateTime time) {
		this.startTime = time;
	}

	public DateTime GetEndTime() {
		return this.endTime;
	}

	public void SetEndTime(DateTime time) {
		this.endTime = time;
	}

	public long GetLength() {
		return this.length;
	}

	public void SetLength(long value) {
		this.length = value;
	}

	/// <summary>
	/// Computed once over the whole file with MD5, each byte formatted with a fixed format string
	/// and joined, then kept for later calls.
	/// </summary>
	public string GetContentHash() {
		if(this.contentHash == null) {
			byte[] hash;
			using(FileStream stream = this.OpenStream(true))
				hash = MD5.Create().ComputeHash(stream);
			StringBuilder builder = new StringBuilder();
			for(int i = 0; i < hash.Length; i++) {
				builder.Append(hash[i].ToString(StringTable.Get(-1748557442)));
			}
			this.contentHash = builder.ToString();
		}
		return this.contentHash;
	}

	public SortedList<long, long> GetSkippedRanges() {
		return this.skippedRanges;
	}

	public IEnumerable<CaptureRecord> ReadAllFrames() {
		SortedList<long, long> frameRanges = new SortedList<long, long>();
		// The upper bound long.MaxValue means reading continues until the end of the file ends
		// ReadRanges.
		frameRanges.Add(this.GetDataOffset(), long.MaxValue);
		return this.ReadRanges(frameRanges);
	}

	/// <summary>
	/// The records of the ranges, handed out in lists of up to chunkSize records.
	/// </summary>
	public IEnumerable<List<CaptureRecord>> ReadChunks(SortedList<long, long> ranges, int chunkSize) {
		// A new list is started after each yield, so callers may keep earlier chunks. A chunkSize
		// of 0 never equals the count after an add, so every record arrives in one final chunk.
		List<CaptureRecord> chunk = new List<CaptureRecord>(chunkSize);
		foreach(CaptureRecord record in this.ReadRanges(ranges)) {
			chunk.Add(record);
			if(chunk.Count == chunkSize) {
				yield return chunk;
				chunk = new List<CaptureRecord>(chunkSize);
			}
		}
		if(chunk.Count > 0) yield return chunk;
	}

	/// <summary>
	/// Flows that have no records in this file are ignored. Overlapping ranges with different
	/// starts are not merged here, but ReadRanges never moves backwards, so no record is read
	/// twice.
	/// </summary>
	public IEnumerable<CaptureRecord> ReadFramesFor(List<ConversationFlow> flows) {
		SortedList<long, long> frameRanges = new SortedList<long, long>();
		foreach(ConversationFlow flow in flows) {
			if(flow.GetFileRanges().ContainsKey(this)) {
				PacketRangeTracker tracker = flow.GetFileRanges()[this];
				long start = tracker.GetEarliest().GetOffset();
				long end = tracker.GetLatest().GetOffset();
				if(frameRanges.ContainsKey(start)) {
					if(frameRanges[start] < end) frameRanges[start] = end;
				}
				else
					frameRanges.Add(start, end);
			}
		}
		return this.ReadRanges(frameRanges);
	}

	/// <summary>
	/// Reads the records that start within the ranges (first to last record offset, inclusive) in
	/// file order, numbered from 1. A corrupt record is skipped to the next record start that
	/// ReadFrameOffset finds, and the skipped bytes are noted as a range (start, length).
	/// </summary>
	public IEnumerable<CaptureRecord> ReadRanges(SortedList<long, long> startToEnd) {
		int number = 0;
		long position = 0;
		using(FileStream stream = this.OpenStream(true)) {
			foreach(KeyValuePair<long, long> range in startToEnd) {
				// position only moves forward, so a range that starts inside data already read
				// resumes where the last read ended.
				if(range.Key > position) position = range.Key;
				while(position <= range.Value) {
					CaptureRecord record;
					try {
						if(stream.Position != position) stream.Position = position;
						record = this.ReadFrame(stream, number + 1);
					}
					catch(IndexOutOfRangeException) { yield break; }
					catch(ErrorCodeException) {
						// Searches for the next record start from one byte past the bad record. If
						// none is found, the rest of the file counts as skipped and reading stops.
						// Example: a corrupt record at 100 with the next start at 164 records the
						// skipped range (100, 64) and continues at 164.
						long next = -1;
						try { next = this.ReadFrameOffset(stream, position + 1); }
						catch(IndexOutOfRangeException) { }
						long skipped = (next < 0 ? stream.Length : next) - position;
						// A region is recorded only once per start offset, but length grows on
						// every pass over it.
						if(!this.skippedRanges.ContainsKey(position)) this.AddSkippedRange(position, skipped);
						this.length += skipped;
						if(next < 0) yield break;
						position = next;
						continue;
					}
					this.length += stream.Position - position;
					position = stream.Position;
					yield return record;
					// Numbers count only records that were yielded, so skipped regions take no
					// number.
					number++;
				}
			}
		}
	}

	/// <summary>
	/// Ordering and hashing both use the full path, which SortedList keys and dictionaries rely on.
	/// </summary>
	public int CompareTo(CaptureFile other) {
		return this.GetFile().FullName.CompareTo(other.GetFile().FullName);
	}

	protected FileStream OpenStream(bool sequential) {
		// The sequential mode uses a 64 KiB buffer with a sequential-scan hint.
		if(sequential) return new FileStream(this.fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, 65536, FileOptions.SequentialScan);
		return this.fileInfo.OpenRead();
	}

	protected void AddSkippedRange(long start, long length) {
		this.skippedRanges.Add(start, length);
	}

	public override int GetHashCode() {
		return this.fileInfo.FullName.GetHashCode();
	}

	/// <summary>
	/// Shared between threads. Reads and writes of its entries are done under a lock on the list
	/// itself.
	/// </summary>
	private static PopularityList<string, Tuple<SortedSet<Tuple<FiveTuple, DateTime>>, CaptureFile>> popularityCache = new PopularityList<string, Tuple<SortedSet<Tuple<FiveTuple, DateTime>>, CaptureFile>>(1337);
	/// <summary>
	/// Every temporary path created here, deleted by ClearCache.
	/// </summary>
	internal static ConcurrentBag<string> tempFiles = new ConcurrentBag<string>();
	/// <summary>
	/// Instances keyed by full path, filled by OpenFile and emptied by ClearCache.
	/// </summary>
	internal static ConcurrentDictionary<string, CaptureFile> openFiles = new ConcurrentDictionary<string, CaptureFile>();

	internal CaptureFile(string path, int fileNumber = 0) {
		this.fileInfo = new FileInfo(path);
		this.fileNumber = fileNumber;
		// Start and end times stay at DateTime.MinValue until a subclass sets them.
		this.SetStartTime(DateTime.MinValue);
		this.SetEndTime(DateTime.MinValue);
		this.skippedRanges = new SortedList<long, long>();
	}

	public abstract int GetDataOffset();
	public abstract IEnumerable<ICaptureInterface> GetInterfaces();
	public abstract RecordHeader ReadFirstHeader();
	public abstract bool IsPcapNg { get; }
	protected abstract CaptureRecord ReadFrame(FileStream stream, int index);
	/// <summary>
	/// Returns the offset of the next record start found at or after position. ReadRanges expects
	/// it to throw IndexOutOfRangeException when the end of the file is reached.
	/// </summary>
	protected abstract long ReadFrameOffset(FileStream stream, long position);
}
internal sealed class CodeLengthCounter : IIndexSource {
	public string Name { get { return StringTable.Get(-1748563403); } }
	public string GetName() { return Name; }

	/// <summary>
	/// Yields every index in the range except one, computed from the data length, count and the
	/// timestamp's second. Example: a data length of 100, a count of 20 and second 7 exclude index
	/// 47.
	/// </summary>
	public IEnumerable<int> EnumerateIndices(byte[] data, int offset, int count, DateTime timestamp, Codec.FlowDirection direction, int codeLength) {
		for(int index = offset; index < offset + count; index++)
			if(index != (data.Length - count) / 2 + timestamp.Second)
				yield return index;
	}

	public CodeLengthCounter() { }
	public bool IsEnabled { get { return false; } }
}
internal static class ArrayUtils {
	/// <summary>
	/// Returns true for the same reference, including two nulls. Returns false if only one is null
	/// or the lengths differ. Otherwise compares element by element.
	/// </summary>
	public static bool ArraysEqual(int[] first, int[] second) {
		//these checks should fail fast
		if(first == second) return true;
		if(first == null || second == null) return false;
		if(first.Length != second.Length) return false;
		for(int i = 0; i < first.Length; i++)
			if(first[i] != second[i]) return false;
		return true;
	}
}
