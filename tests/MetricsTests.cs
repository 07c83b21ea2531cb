/*
 * Checks the metric system through a test game event, Kill, which reports one accumulating kills
 * property under a metric path. Values are read back from the metric service as sorted
 * path[name]|value| strings. The tests add values up per path, watch a data node's change event,
 * and follow saving to metrics.save in the user folder on pause, on a timer and on service
 * removal, then reloading on the next start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Raltero.Api;
using Raltero.Metrics;
using Raltero.Utils.LogWriter;
using UnityEngine;
using Xunit;

namespace Raltero.Tests
{
	public class MetricsTests
	{
		/// <summary>
		/// A game's own event, as a game object implements IGameEvent.
		/// </summary>
		class Kill : IGameEvent
		{
			/// <summary>
			/// The metric path comes from the caller and the event name is fixed; each event
			/// carries one kills property holding the given count.
			/// </summary>
			public Kill(string path, ulong kills)
			{
				GameEventMetricPath = path;
				Properties = new Dictionary<string, IGameEventProperty> { { "kills", new AccumulativeGameEventProperty(kills) } };
			}
			public string GameEventMetricPath { get; private set; }
			public string EventName { get { return "Kill"; } }
			public Dictionary<string, IGameEventProperty> Properties { get; private set; }
		}

		static IList<string> Values(RalteroApplication app)
		{
			return app.GetService<IMetricSystemService>().GetAllCurrentMetricValues().OrderBy(v => v).ToList();
		}

		[Fact]
		public void M1_GameEventsAccumulatePerMetric()
		{
			var app = TestApp.Start();
			var events = app.GetService<IGameEventService>();
			events.HandleGameEvent(new Kill("x", 3));
			events.HandleGameEvent(new Kill("x", 4));
			events.HandleGameEvent(new Kill("y", 1));
			events.HandleGameEvent(new Kill("slots/bonus", 2));
			app.GetService<IMetricSystemService>().AddValueToMetric(new MetricId(new MetricPath("y"), new MetricName("kills")), new MetricValue(5));
			app.GetService<IMetricSystemService>().AddValueToMetric(new MetricId(new MetricPath("slots/bonus"), new MetricName("spins")), new MetricValue(9));
			// Same-named values add up per path: x gets 3+4=7, y gets 1 plus the direct 5 for 6,
			// and slots/bonus keeps kills and spins apart.
			Assert.Equal(new[] { "slots/bonus[kills]|2|", "slots/bonus[spins]|9|", "x[kills]|7|", "y[kills]|6|" }, Values(app));

			var root = MetricSystemData.CreateRootNode();
			var id = new MetricId(new MetricPath("x"), new MetricName("kills"));
			root.UpdateProperty(id, new AccumulativeGameEventProperty(3));
			IList<IMetricSystemDataProperty> all = new List<IMetricSystemDataProperty>();
			// Fills the passed list with the properties found in the node tree.
			root.GetAllChildrenProperties(ref all);
			MetricSystemDataArgs seen = null;
			// Subscribing after the update still reports the current data at once, along with the
			// same id object.
			all[0].PropertyDataChanged += (s, e) => seen = e;
			Assert.Same(id, seen.Id);
			Assert.Equal(3UL, seen.Data.Current);
		}

		[Fact]
		public void M2_MetricsSavedOnPauseStopAndTimerThenLoaded()
		{
			string folder = TestApp.NewFolder();
			var app = TestApp.Start(dataFolder: folder);
			string save = Path.Combine(RalteroApplication.UserFolder, "metrics", "metrics.save");
			app.GetService<IGameEventService>().HandleGameEvent(new Kill("x", 3));
			// Pausing writes the metrics file, and reading it gives the one line and nothing after
			// it.
			Engine.Pause(true);
			var reader = new DataLogReader(save, 10);
			Assert.Equal("x[kills]|3|\n", reader.Read());
			Assert.False(reader.HasMoreData());

			app.GetService<IGameEventService>().HandleGameEvent(new Kill("x", 2));
			// 601 frames of 0.1 s pass 60 s, which is expected to trigger a timed save with x at
			// 5.
			Engine.RunFrames(601, 0.1f);
			Assert.Equal("x[kills]|5|\n", new DataLogReader(save, 10).Read());

			app.GetService<IGameEventService>().HandleGameEvent(new Kill("z", 1));
			// Removing the service saves again, now including z, so the file has two lines.
			app.RemoveService<IMetricSystemService>();
			Assert.Equal(2, File.ReadAllText(save).Count(c => c == '\n'));

			app = TestApp.Start(dataFolder: folder);
			Assert.Equal(new[] { "x[kills]|5|", "z[kills]|1|" }, Values(app));

			// With debug off in the settings the file still loads and saves, so z goes from 1 to
			// 3.
			app = TestApp.Start(dataFolder: folder, settingsPath: TestApp.WriteSettings(c => { }, debug: false));
			app.GetService<IGameEventService>().HandleGameEvent(new Kill("z", 2));
			app.RemoveService<IMetricSystemService>();
			Assert.Contains("z[kills]|3|", File.ReadAllText(save));

			// A file written by hand in the same line format is expected to be rejected, leaving
			// no metrics.
			File.WriteAllText(save, "x[kills]|99|\n");
			app = TestApp.Start(dataFolder: folder);
			Assert.Empty(Values(app));
		}
	}
}
