/*
 * Tests side-loading. One builds an app manifest from XmlNode trees and checks asset defaults and
 * required-attribute errors. Another runs a DownloadSet over the shared test server and a jar: zip
 * entry, checking pause, failure accounting and byte totals. The last checks that
 * DependencyFileCache keeps one version per name, persists across reopen, prunes to a list and
 * rejects path-escaping names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Raltero.SideLoading;
using Raltero.Utils.Net;
using Raltero.Utils.Xml;
using UnityEngine;
using Xunit;

namespace Raltero.Tests
{
	public class SideLoadingTests
	{
		/// <summary>
		/// Builds an asset node from a name and pairs of attribute names and values, so the array
		/// must have an even length.
		/// </summary>
		static XmlNode Asset(string name, params string[] attributes)
		{
			var node = new XmlNode("asset", "");
			node.AddAttribute("name", name);
			for (int i = 0; i < attributes.Length; i += 2) { node.AddAttribute(attributes[i], attributes[i + 1]); }
			return node;
		}

		[Fact]
		public void S1_ManifestTitlesAssetsAndGameInfo()
		{
			var manifestNode = new XmlNode("manifest", "");
			manifestNode.AddAttribute("appId", "casino");
			manifestNode.AddAttribute("appVersion", "2.1");
			var slots = new XmlNode("gameTitle", "");
			slots.AddAttribute("name", "Slots");
			// Gives every asset attribute, as the baseline for the defaults checked on "sounds".
			slots.AddChild(Asset("reels", "url", "slots/reels.bundle", "targetName", "reels.bundle", "fileSize", "2048", "activeVersion", "1.2",
				"minVersion", "1.0", "startDate", "2026-01-01T00:00:00Z", "endDate", "2026-02-01T00:00:00Z", "required", "false", "md5Hash", "abc",
				"description", "Reels", "type", "bundle"));
			// Leaves out fileSize, required, minVersion and the dates, so these take their
			// defaults.
			slots.AddChild(Asset("sounds", "url", "slots/sounds.bundle", "targetName", "sounds.bundle", "activeVersion", "3.0", "md5Hash", "def",
				"description", "Sounds", "type", "bundle"));
			manifestNode.AddChild(slots);
			var poker = new XmlNode("gameTitle", "");
			poker.AddAttribute("name", "Poker");
			manifestNode.AddChild(poker);

			var manifest = (RalteroAppManifest)RalteroAppManifest.FromXml(manifestNode);
			Assert.Equal("casino", manifest.AppId);
			Assert.Equal(new Version(2, 1), manifest.AppVersion);
			Assert.Equal(new[] { "Slots", "Poker" }, manifest.Games.Select(g => g.Name));
			// The lowercase key finds the title named "Slots", so the lookup ignores case.
			var title = (RalteroGameTitle)manifest["slots"];
			RalteroAsset reels = title.Assets[0], sounds = title.Assets[1];
			Assert.Equal(2048UL, reels.Size);
			// Setting required="false" makes the asset optional.
			Assert.True(reels.IsOptional);
			Assert.Equal(new DateTime(2026, 2, 1, 0, 0, 0, DateTimeKind.Utc), reels.EndDate);
			// The dependency key is made from targetName and activeVersion.
			Assert.Equal(new DependencyKey("reels.bundle", new Version(1, 2)), reels.DependencyKey);
			Assert.Equal("slots/reels.bundle", reels.ContentPath);
			// Without fileSize the size is 0, the asset is required, the end date is
			// DateTime.MaxValue and the minimum version falls back to the activeVersion 3.0.
			Assert.Equal(0UL, sounds.Size);
			Assert.True(sounds.IsRequired);
			Assert.Equal(DateTime.MaxValue, sounds.EndDate);
			Assert.Equal(new Version(3, 0), sounds.MinimumVersion);
			var noVersion = new XmlNode("gameTitle", "");
			noVersion.AddAttribute("name", "Bingo");
			noVersion.AddChild(Asset("cards", "url", "u", "targetName", "t", "md5Hash", "m", "description", "d", "type", "bundle"));
			// An asset without activeVersion makes the title parse throw ArgumentNullException.
			Assert.Throws<ArgumentNullException>(() => RalteroGameTitle.FromXml(noVersion));
			Assert.Empty(((RalteroGameTitle)manifest["Poker"]).Assets);

			// A manifest without appVersion is rejected.
			var broken = new XmlNode("manifest", "");
			broken.AddAttribute("appId", "casino");
			Assert.Throws<ArgumentNullException>(() => RalteroAppManifest.FromXml(broken));
			var nameless = new XmlNode("gameTitle", "");
			manifestNode.AddChild(nameless);
			// A single title without a name makes the whole otherwise valid manifest fail.
			Assert.Throws<ArgumentNullException>(() => RalteroAppManifest.FromXml(manifestNode));
		}

		[Fact]
		public void S2_DownloadSetFromServerAndJar()
		{
			// The shared test server serves files from its content folder, so the files written
			// under "games" are downloaded from there.
			string content = TestApp.Server != null ? TestApp.ContentFolder : null;
			Directory.CreateDirectory(Path.Combine(content, "games"));
			// 300000 bytes of patterned content mean any lost or moved byte fails the comparison
			// further down.
			byte[] big = Enumerable.Range(0, 300000).Select(i => (byte)(i % 251)).ToArray();
			File.WriteAllBytes(Path.Combine(content, "games", "slots.bundle"), big);
			File.WriteAllText(Path.Combine(content, "games", "poker.bundle"), "poker");
			string zip = Path.Combine(TestApp.NewFolder(), "app.zip");
			using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
			using (var writer = new StreamWriter(archive.CreateEntry("assets/readme.txt").Open()))
			{
				writer.Write("packaged");
			}
			string target = TestApp.NewFolder();
			string baseUrl = string.Format("http://127.0.0.1:{0}/games/", TestApp.Server.Port);

			var set = new DownloadSet("games");
			set.Add(baseUrl + "slots.bundle", Path.Combine(target, "slots.bundle"), "slots");
			set.Add(baseUrl + "poker.bundle", Path.Combine(target, "poker.bundle"), "poker");
			set.Add(baseUrl + "missing.bundle", Path.Combine(target, "missing.bundle"), "missing");
			// A jar: URL with "!/" names an entry inside the zip file, so downloads from an
			// archive are covered too.
			set.Add("jar:" + new Uri(zip).AbsoluteUri + "!/assets/readme.txt", Path.Combine(target, "readme.txt"), "jar");
			var items = new List<string>();
			var done = new ManualResetEventSlim();
			int updates = 0;
			// Each item is tagged with a string as user data. The list is locked because the
			// events may come from download threads.
			set.ItemComplete += (s, e) => { lock (items) items.Add(((DownloadItem)s).GetUserData<string>()); };
			set.Update += (s, e) => Interlocked.Increment(ref updates);
			set.DownloadComplete += (s, e) => done.Set();
			set.Start();
			// The set is paused right after Start, and 25 frames of about 20 ms must pass without
			// the set completing.
			set.Pause(true);
			for (int i = 0; i < 25; i++) { Engine.Step(0.02f); Thread.Sleep(20); }
			Assert.False(done.IsSet);
			set.Pause(false);
			NetworkTests.WaitFor(() => done.IsSet);

			// The tags are sorted because items finish in no fixed order. The missing item still
			// raises ItemComplete.
			Assert.Equal(new[] { "jar", "missing", "poker", "slots" }, items.OrderBy(i => i));
			Assert.Equal(big, File.ReadAllBytes(Path.Combine(target, "slots.bundle")));
			Assert.Equal("poker", File.ReadAllText(Path.Combine(target, "poker.bundle")));
			Assert.Equal("packaged", File.ReadAllText(Path.Combine(target, "readme.txt")));
			// The failed item leaves no file at its target.
			Assert.False(File.Exists(Path.Combine(target, "missing.bundle")));
			Assert.Equal(DownloadTracker.DownloadState.Failed, set.DownloadItems.Single(i => i.GetUserData<string>() == "missing").DownloadTracker.State);
			Assert.Equal(3, set.DownloadStats.CompletedItems);
			Assert.Equal(1, set.DownloadStats.NonCompletedItems);
			// 300000 bytes from slots, 5 from "poker" and 8 from "packaged" give 300013. The
			// failed item adds nothing.
			Assert.Equal((ulong)(big.Length + 5 + 8), set.DownloadStats.TotalBytes);
			Assert.NotNull(set.DownloadStats.WhenCompleted);
			Assert.True(set.IsComplete);
			Assert.True(updates > 0);

			var empty = new DownloadSet("none");
			empty.Start();
			bool emptyDone = false;
			// The handler is added after Start, so the assertion requires that a set with no items
			// still calls it once it is subscribed.
			empty.DownloadComplete += (s, e) => emptyDone = true;
			Assert.True(emptyDone);
		}

		[Fact]
		public void S3_VersionedContentCache()
		{
			string cachePath = Path.Combine(TestApp.NewFolder(), "cache");
			string downloads = TestApp.NewFolder();
			// Writes the text to a new uniquely named file, which stands in for a finished
			// download handed to the cache.
			Func<string, string, FileInfo> download = (name, text) =>
			{
				string path = Path.Combine(downloads, Guid.NewGuid().ToString("N"));
				File.WriteAllText(path, text);
				return new FileInfo(path);
			};
			var cache = new DependencyFileCache(cachePath);
			var reels1 = new DependencyKey("reels", new Version(1, 0));
			cache.Add(reels1, download("reels", "v1"));
			cache.Add(new DependencyKey("sounds", new Version(2, 0)), download("sounds", "s2"));
			// Names compare without regard to case.
			Assert.True(cache.Contains(new DependencyKey("REELS", new Version(1, 0))));
			Assert.Equal("v1", File.ReadAllText(cache[reels1].FullName));

			var reels2 = new DependencyKey("reels", new Version(1, 1));
			// Adding a newer version under the same name replaces the old one, as the next
			// assertion shows.
			cache.Add(reels2, download("reels", "v2"));
			Assert.False(cache.Contains(reels1));
			Assert.Equal(reels2, cache.GetContentByName("Reels"));
			// GetContent(null) returns every entry, here reels 1.1 and sounds 2.0.
			Assert.Equal(2, cache.GetContent(null).Count());

			// A new cache on the same path must read back what the first one stored.
			var reopened = new DependencyFileCache(cachePath);
			Assert.Equal("v2", File.ReadAllText(reopened[reels2].FullName));
			Assert.Equal(new DependencyKey("sounds", new Version(2, 0)), reopened.GetContentByName("sounds"));

			// Drops every entry that is not in the list, and the drop is persisted, as the fresh
			// instance further down shows.
			DependencyCacheUtils.RemoveFilesInCacheNotInList(reopened, new List<DependencyKey> { reels2 });
			Assert.Single(reopened.GetContent(null));
			Assert.Null(reopened.GetContentByName("sounds"));
			Assert.Single(new DependencyFileCache(cachePath).GetContent(null));
			// A name that would climb out of the cache folder is rejected with ArgumentException.
			Assert.Throws<ArgumentException>(() => reopened.Add(new DependencyKey("../escape", new Version(1, 0)), download("x", "x")));
		}
	}
}
