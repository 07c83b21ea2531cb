/*
 * Unit tests for the utilities library, each a small self-contained scenario. They cover argument
 * checks, value conversion, async result chaining, event dispatch, log writers and readers with
 * checksums, JSON and XML handling, cached settings and configuration, service discovery, audits,
 * statistics, the blocking queue, an operation queue that retries, HTTP downloads with progress,
 * and thread-safe collections. File-based tests write under fresh folders from TestApp.NewFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Collections;
using Raltero.Utils.Diagnostics;
using Raltero.Utils.Events;
using Raltero.Utils.Json;
using Raltero.Utils.LogWriter;
using Raltero.Utils.Net;
using Raltero.Utils.Queue;
using Raltero.Utils.Services;
using Raltero.Utils.Xml;
using Xunit;

namespace Raltero.Tests
{
	public class UtilsTests
	{
		static string TempPath(string name)
		{
			return Path.Combine(TestApp.NewFolder(), name);
		}

		[Fact]
		public void U1_ValidationRejectsBadArguments()
		{
			Assert.Throws<ArgumentNullException>(() => Validation.CheckNotNull((object)null, "x"));
			Assert.Throws<ArgumentException>(() => Validation.CheckString(" ", "s"));
			Assert.Equal(5, Validation.CheckRangeInclusive(5, 1, 5, "v"));
			Assert.Throws<ArgumentOutOfRangeException>(() => Validation.CheckRangeInclusive(6, 1, 5, "v"));
			// A null nullable passes through unchecked.
			Assert.Null(Validation.CheckRangeInclusive((int?)null, 1, 5, "v"));
			var ex = Assert.Throws<ArgumentOutOfRangeException>(() => Validation.CheckPositive(-3f, "f"));
			Assert.Contains("Value must be > 0", ex.Message);
			// Where hides the collection type, so the check works on a lazy sequence and hands
			// back one that can still be counted.
			Assert.Equal(3, Validation.CheckNotEmpty(Enumerable.Range(1, 3).Where(i => i > 0), "seq").Count());
			Assert.Throws<ArgumentException>(() => Validation.CheckNotEmpty(Enumerable.Empty<int>().Where(i => i > 0), "seq"));
		}

		[Fact]
		public void U2_ValueConversionFallsBackToDefaults()
		{
			// Text that cannot be parsed returns the given default.
			Assert.Equal(7, ValueConversion.ConvertToInt32("abc", 7));
			Assert.Equal(42L, ValueConversion.ConvertToInt64("42", 0));
			Assert.True(ValueConversion.ConvertToBoolean("TRUE", false));
			Assert.True(ValueConversion.ConvertToBoolean("yes", true));
			var dict = new Dictionary<string, object> { { "k", null } };
			// A key that is present with a null value gives an empty string, while a missing key
			// gives the default.
			Assert.Equal(string.Empty, ValueConversion.ConvertToString(dict, "k", "d"));
			Assert.Equal("d", ValueConversion.ConvertToString(dict, "missing", "d"));
			Assert.Throws<ArgumentNullException>(() => ValueConversion.ConvertToDouble(null));
		}

		[Fact]
		public void U3_AsyncResultsChainsAndProxies()
		{
			var results = new List<string>();
			// The chain calls its handlers in the order they were given, and the proxy forwards
			// the result to the chain.
			var chain = new AsyncResultHandlerChain(r => results.Add("first:" + r.Result), r => results.Add("second:" + r.Result));
			var proxy = new AsyncResultHandlerProxy(chain.CallbackProxy);
			proxy.CallbackProxy(new AsyncCallResult("x"));
			Assert.Equal(new[] { "first:x", "second:x" }, results);

			var failed = new AsyncCallResult(new InvalidOperationException("bad"));
			Assert.True(failed.HasException);
			// Reading Result on a failed call throws the stored exception.
			Assert.Throws<InvalidOperationException>(() => failed.Result);
			Assert.Equal(3, new AsyncCallResult(3).GetResult<int>());

			AsyncCallResult<int> typed = null;
			new AsyncResultHandlerProxy<int>(r => typed = r).CallbackProxy(new AsyncCallResult<int>(9));
			// The typed result converts to its value by an explicit cast.
			Assert.Equal(9, (int)typed);
		}

		[Fact]
		public void U4_FireEventSurvivesThrowingHandler()
		{
			int calls = 0;
			// The first handler throws, and FireEvent must still call the second, which adds the
			// value 5.
			EventHandler<ValueChangedEventArgs<int>> handlers = (s, e) => { throw new Exception("boom"); };
			handlers += (s, e) => calls += e.Value;
			EventHelpers.FireEvent(handlers, this, new ValueChangedEventArgs<int>(5));
			Assert.Equal(5, calls);
		}

		[Fact]
		public void U5_TextLogsReplayIntoDataLog()
		{
			string path = TempPath("text.log");
			var list = new ListLogWriter("list");
			list.LogWarning("careful");
			list.WriteLine("plain line");
			// A newline delimiter means the replay writes each log entry as one line.
			var data = new DataLogWriter("data", path, (byte)'\n');
			list.Replay(data);
			data.Flush();
			var reader = new DataLogReader(path, (byte)'\n');
			string first = reader.Read();
			Assert.Contains("Warning", first);
			Assert.Contains("careful", first);
			// The plain line comes back with its newline delimiter attached.
			Assert.Equal("plain line\n", reader.Read());
			Assert.False(reader.HasMoreData());
		}

		[Fact]
		public void U6_ChecksummedDataLogRoundTripAndCorruption()
		{
			string path = TempPath("data.bin");
			// With a 0 delimiter, each record is read back with its trailing 0 byte, as "one\0"
			// and { 1, 2, 0 } show.
			var writer = new DataLogWriter("data", path, 0);
			writer.WriteData("one");
			writer.WriteData(new byte[] { 1, 2 });
			writer.Close();
			var reader = new DataLogReader(path);
			Assert.Equal("one\0", reader.Read());
			Assert.Equal(new byte[] { 1, 2, 0 }, reader.ReadData());

			byte[] raw = File.ReadAllBytes(path);
			// Flipping the first byte breaks the stored checksum, so ReadFile returns null and the
			// reader reports the file as invalid.
			raw[0] ^= 0xFF;
			File.WriteAllBytes(path, raw);
			Assert.Null(FileIOHelper.ReadFile(path));
			Assert.False(new DataLogReader(path).IsValid());
		}

		[Fact]
		public void U7_JsonEncoderTextFilesAndTypes()
		{
			var data = new Dictionary<string, object> { { "n", 5 }, { "f", 1.5 }, { "s", "a\"b" }, { "l", new List<object> { 1, "two", null } }, { "o", new Dictionary<string, object> { { "b", true } } } };
			string text = JsonEncoder.Serialize(data);
			var back = JsonEncoder.Deserialize(text);
			// Integers come back as long and 1.5 as double, and nested lists and dictionaries
			// survive the round trip.
			Assert.Equal(5L, back["n"]);
			Assert.Equal(1.5, back["f"]);
			Assert.Equal("a\"b", back["s"]);
			Assert.Equal(new List<object> { 1L, "two", null }, back["l"]);
			Assert.Equal(true, ((Dictionary<string, object>)back["o"])["b"]);
			// A JSON array at the top level gives null, because Deserialize returns a dictionary.
			Assert.Null(JsonEncoder.Deserialize("[1,2]"));

			string path = TempPath("data.json");
			JsonEncoder.SerializeToFile(JsonEncoder.JsonEncode(new Sample { Name = "x" }), path);
			Assert.Equal("x", JsonEncoder.ParseFile(path)["name"]);
			Assert.Equal("x", JsonEncoder.Deserialize<Sample>(JsonEncoder.ParseFile(path)).Name);
			string formatted = JsonEncoder.FormatJson(back);
			// FormatJson indents with four spaces, and parsing the formatted text gives back the
			// same compact form.
			Assert.Contains("    \"n\": 5", formatted);
			Assert.Equal(text, JsonEncoder.Serialize(JsonEncoder.Deserialize(formatted)));
			// The number 5 decodes to the enum member whose value is 5.
			Assert.Equal(DayOfWeek.Friday, JsonEncoder.DecodeEnum(typeof(DayOfWeek), JsonEncoder.Deserialize("{\"d\":5}")["d"]));
		}

		public class Sample : IJsonSerialization
		{
			public string Name;
			public Dictionary<string, object> Serialize() { return new Dictionary<string, object> { { "name", Name } }; }
			public void Deserialize(Dictionary<string, object> data) { Name = (string)data["name"]; }
		}

		[Fact]
		public void U8_XmlTreesBuiltPrintedAndRead()
		{
			var doc = new XmlDocumentNode();
			var root = new XmlNode("games", string.Empty);
			doc.AddChild(root);
			var game = new XmlNode("game", "slots");
			// The attribute is given already escaped. The getter returns it unescaped, and
			// ToString writes it escaped again.
			game.AddAttribute("title", "a&lt;b &amp; c");
			game.AddAttribute("count", 3);
			root.AddChild(game);
			Assert.Equal("a<b & c", game.GetAttributeAsString("title"));
			Assert.Equal(3, game.GetAttributeAsInt32("count", 0));
			Assert.Same(game, doc.RootNode["game"]);
			Assert.Contains("title=\"a&lt;b &amp; c\"", doc.ToString());
			Assert.Equal("x<y", XmlNode.UnescapeString("x&lt;y"));
			// A document takes only one root node, so a second one throws.
			Assert.Throws<Exception>(() => doc.AddChild(new XmlNode("second", "")));
		}

		[Fact]
		public void U9_CachedSettingsCommittedAndReadBack()
		{
			string path = TempPath("settings.json");
			var settings = new CachedSettings(path);
			settings["count"] = 3;
			settings["span"] = TimeSpan.FromSeconds(90);
			// The settings are dirty after a set and before Commit, and a freshly loaded copy is
			// not dirty.
			Assert.True(settings.IsDirty);
			settings.Commit();
			var again = new CachedSettings(path);
			Assert.Equal(3, again.GetPropertyAsInt32("count", 0));
			Assert.Equal(TimeSpan.FromSeconds(90), again.GetPropertyAsTimeSpan("span", TimeSpan.Zero));
			Assert.False(again.IsDirty);

			// With AutoCommit on, each set is written at once, so a new instance reads the flag
			// without a Commit.
			var auto = new CachedSettings(path) { AutoCommit = true };
			auto["flag"] = true;
			Assert.True(new CachedSettings(path).GetPropertyAsBoolean("flag", false));
		}

		[Fact]
		public void U10_BaseConfigurationIsCaseInsensitive()
		{
			// Keys ignore case, and a key stored with a null value returns null instead of the
			// default.
			var config = new BaseConfiguration(new Dictionary<string, object> { { "Timeout", "30" }, { "on", "true" }, { "nothing", null } });
			Assert.Equal("30", config.GetConfigurationString("TIMEOUT"));
			Assert.True(config.GetConfigurationEnabled("ON"));
			Assert.True(config.GetConfigurationEnabled("missing", true));
			Assert.Null(config.GetConfigurationString("nothing", "default"));
			// Setting "timeout" replaces the value stored under "Timeout".
			config.SetConfigurationValue("timeout", 5);
			Assert.Equal(5, config.GetConfigurationValue("Timeout"));
		}

		class Extender : IServiceExtender
		{
			public List<string> Calls = new List<string>();
			public void OnStart(IServiceDiscovery d) { Calls.Add("start"); }
			public void OnStop(IServiceDiscovery d) { Calls.Add("stop"); }
		}

		[Fact]
		public void U11_ServiceDiscoveryStartsStopsAndNotifies()
		{
			var discovery = new ServiceDiscovery();
			var seen = new List<bool>();
			// The dependency callback is told true when an Extender is added and false when one
			// goes away.
			discovery.AddDependency<Extender>((s, added) => seen.Add(added));
			var service = discovery.Add(new Extender());
			Assert.Same(service, discovery.GetRequiredService<Extender>());
			// Adding a second Extender replaces the first, which stops it, giving false then true.
			// RemoveService then gives the final false.
			discovery.Add(typeof(Extender), new Extender());
			discovery.RemoveService<Extender>();
			Assert.Equal(new[] { "start", "stop" }, service.Calls);
			Assert.Equal(new[] { true, false, true, false }, seen);
			Assert.Throws<ServiceNotAvailableException>(() => discovery.GetRequiredService<Extender>());
			// An object that is not of the registered type is rejected.
			Assert.Throws<ArgumentException>(() => discovery.Add(typeof(Extender), "not one"));
			ServiceDependencyDelegate<Extender> once = null;
			// This dependency removes itself while being notified, and the later dependency must
			// still be called exactly once.
			once = (s, added) => { if (added) discovery.RemoveDependency(once); };
			var late = new List<bool>();
			discovery.AddDependency(once);
			discovery.AddDependency<Extender>((s, added) => late.Add(added));
			discovery.Add(new Extender());
			Assert.Equal(new[] { true }, late);
		}

		class Item : NamedAuditItem { public Item(string n) : base(n) { } }

		[Fact]
		public void U12_AuditLogCarriesItsOwnTime()
		{
			var seen = new List<AuditEventArgs>();
			EventHandler<AuditEventArgs> handler = (s, e) => seen.Add(e);
			AuditLog.Audits += handler;
			try
			{
				new AuditHelper(this).Audit(AuditSeverity.Warning, new Item("Login"), "Failed", "user {0}", "bob");
				var e = Assert.Single(seen, a => a.Auditor == "UtilsTests");
				Assert.Equal("user bob", e.Description);
				string first = e.ToString();
				// The description is already formatted, and sleeping past a second shows that
				// ToString uses the time stored when the audit was created.
				Thread.Sleep(1100);
				Assert.Equal(first, e.ToString());
				Assert.Contains("[Warning] UtilsTests: Login|Failed: user bob", first);
				var error = new InvalidOperationException("boom");
				new AuditHelper(this).Audit(new Item("Login"), "Crashed", error);
				Assert.Same(error, seen.Last().Exception);
			}
			finally { AuditLog.Audits -= handler; }
		}

		[Fact]
		public void U13_StatsCollectorAggregates()
		{
			var stats = new StatsCollector("fps");
			// The mean is 0 before any sample. For 2 and 4, the mean is 3 and the standard
			// deviation is sqrt(((2-3)^2+(4-3)^2)/2)=1.
			Assert.Equal(0, stats.Mean);
			stats.Add(2);
			stats.Add(4);
			Assert.Equal(3, stats.Mean);
			Assert.Equal(1, stats.StandardDeviation);
			Assert.Equal(2, stats.Min);
			Assert.Equal(4, stats.Max);
		}

		[Fact]
		public void U14_ThreadSafeQueueFullEmptyClosed()
		{
			var queue = new ThreadSafeQueue<int>("q", 2);
			queue.Insert(1);
			queue.Insert(2);
			// The capacity is 2, so a timed insert on a full queue throws QueueFullException.
			Assert.Throws<QueueFullException>(() => queue.Insert(3, TimeSpan.FromMilliseconds(50)));
			Assert.Equal(1, queue.GetItem());
			// A zero timeout still returns an item that is already there, and on an empty queue a
			// timed read throws.
			Assert.Equal(2, queue.GetItem(TimeSpan.Zero));
			Assert.Throws<QueueEmptyException>(() => queue.GetItem(TimeSpan.FromMilliseconds(50)));

			int got = 0;
			// The reader blocks on an empty queue until the insert 100 ms later wakes it.
			var reader = new Thread(() => got = queue.GetItem());
			reader.Start();
			Thread.Sleep(100);
			queue.Insert(7);
			Assert.True(reader.Join(2000));
			Assert.Equal(7, got);
			queue.Insert(8);
			queue.Insert(9);
			// With 8 and 9 queued the queue is full. The infinite-timeout insert of 10 blocks
			// until the helper thread removes 8.
			new Thread(() => { Thread.Sleep(100); queue.GetItem(); }).Start();
			queue.Insert(10, ThreadSafeQueue<int>.InfiniteTimeout);
			// The read of 11 blocks until the second helper inserts it.
			new Thread(() => { Thread.Sleep(100); queue.Insert(11); }).Start();
			Assert.Equal(9, queue.GetItem(ThreadSafeQueue<int>.InfiniteTimeout));
			Assert.Equal(10, queue.GetItem(ThreadSafeQueue<int>.InfiniteTimeout));
			Assert.Equal(11, queue.GetItem(ThreadSafeQueue<int>.InfiniteTimeout));
			// After Close, both reading and inserting throw QueueClosedException.
			queue.Close(false);
			Assert.Throws<QueueClosedException>(() => queue.GetItem());
			Assert.Throws<QueueClosedException>(() => queue.Insert(1));
		}

		/// <summary>
		/// Serial single-processor policy that is also its own retry policy. It accepts only
		/// results that have a value, and asks for a 10 ms wait before each retry.
		/// </summary>
		class Policy : IOperationQueuePolicy, IQueueRetryPolicy
		{
			public int MaxItems { get { return 10; } }
			public bool IsSerial { get { return true; } }
			public int MaxProcessors { get { return 1; } }
			public ThreadPriority Priority { get { return ThreadPriority.Normal; } }
			public RetryWaitSemantics RetryWait { get { return RetryWaitSemantics.Disabled; } }
			public IQueueRetryPolicy GetRetryPolicy(IQueueOperation operation) { return this; }
			public bool CanAccept(AsyncCallResult result, out TimeSpan? wait)
			{
				wait = TimeSpan.FromMilliseconds(10);
				return result.HasResult;
			}
		}

		/// <summary>
		/// Attempts 1 and 2 return an IOException result, and attempt 3 returns "done".
		/// </summary>
		class FlakyOperation : QueueOperation
		{
			public int Attempts;
			public FlakyOperation(AsyncResultHandler done) { CompletionRoutine = done; }
			protected override AsyncCallResult OnExecute(TimeSpan? timeout)
			{
				return ++Attempts < 3 ? new AsyncCallResult(new IOException("again")) : new AsyncCallResult("done");
			}
		}

		class Queue : OperationQueue
		{
			public Queue() : base("ops", new Policy()) { }
			/// <summary>
			/// Exposes the base class's inner queue so the test can add an operation directly.
			/// </summary>
			public void Add(IQueueOperation op) { this.Queue.Insert(op); }
		}

		[Fact]
		public void U15_OperationQueueRetriesUntilAccepted()
		{
			var done = new ManualResetEventSlim();
			AsyncCallResult final = null;
			var op = new FlakyOperation(r => { final = r; done.Set(); });
			var queue = new Queue();
			queue.Add(op);
			Assert.True(done.Wait(5000));
			// The two failures are retried and the third result is accepted, so the completion
			// routine sees "done" after exactly 3 attempts.
			Assert.Equal(3, op.Attempts);
			Assert.Equal("done", final.Result);
			queue.Close(false);
		}

		[Fact]
		public void U16_HttpDownloadToFileWithProgress()
		{
			byte[] body = Enumerable.Range(0, 200000).Select(i => (byte)i).ToArray();
			using (var server = new TestHttpServer(c =>
			{
				// Any other path gets 404, which is used for the failing download below.
				if (c.Request.Url.AbsolutePath != "/file.bin") { c.Response.StatusCode = 404; return; }
				c.Response.ContentLength64 = body.Length;
				c.Response.OutputStream.Write(body, 0, body.Length);
			}))
			{
				string path = TempPath("file.bin");
				var tracker = new DownloadTracker(server.Url + "file.bin", null, null);
				var states = new List<DownloadTracker.DownloadState>();
				var finished = new ManualResetEventSlim();
				// Records each state change and signals once the tracker reaches a final state.
				tracker.StateChanged += (s, e) => { states.Add(tracker.State); if (tracker.IsFinal) finished.Set(); };
				HttpDownloadClient.Download(server.Url + "file.bin", new FileReceiver(path), tracker, DateTime.MinValue);
				Assert.True(finished.Wait(10000));
				Assert.Equal(DownloadTracker.DownloadState.Complete, tracker.State);
				Assert.Contains(DownloadTracker.DownloadState.Active, states);
				// All 200000 bytes are counted and written to the file in order.
				Assert.Equal((ulong)body.Length, tracker.BytesRead);
				Assert.Equal(body, File.ReadAllBytes(path));

				string missing = TempPath("missing.bin");
				var failedTracker = new DownloadTracker(server.Url + "missing", null, null);
				var failed = new ManualResetEventSlim();
				failedTracker.StateChanged += (s, e) => { if (failedTracker.IsFinal) failed.Set(); };
				HttpDownloadClient.Download(server.Url + "missing", new FileReceiver(missing), failedTracker, DateTime.MinValue);
				Assert.True(failed.Wait(10000));
				Assert.Equal(DownloadTracker.DownloadState.Failed, failedTracker.State);
				// A 404 ends in Failed and leaves no file behind.
				Assert.False(File.Exists(missing));
			}
		}

		[Fact]
		public void U17_ThreadSafeCollections()
		{
			var list = new ThreadSafeList<string>();
			// 100 parallel adds must all land.
			Parallel.For(0, 100, i => list.Add("i" + i));
			Assert.Equal(100, list.Count);
			Assert.NotNull(list.GetNext());
			var dict = new RalteroConcurrentDictionary<string, int>();
			Parallel.For(0, 100, i => dict["k" + i] = i);
			// After the parallel writes, key k42 holds 42.
			Assert.True(dict.TryGetValue("k42", out int v) && v == 42);
			Assert.True(dict.Remove("k42"));
			Assert.False(dict.ContainsKey("k42"));
			Assert.Equal("k7", dict.ReturnMatchedKeyOrNull(k => k == "k7"));
			// New keys are added while Keys is being enumerated, and the test requires that this
			// does not throw.
			foreach (string key in dict.Keys) { dict[key + "x"] = 0; }
			Assert.True(dict.ContainsKey("k7x"));
		}
	}
}
