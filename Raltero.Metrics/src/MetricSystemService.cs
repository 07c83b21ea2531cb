namespace Raltero.Metrics
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using Api;
    using Utils;
    using Utils.LogWriter;
    using Utils.Services;
    using UnityEngine;

    /// <summary>
    /// The service responsible for creating and managing Metrics.
    /// Game Designers should 'drop' events into the system without caring what happens to it after that.
    /// This service does the work of creating Metrics from the events and managing them for continueed use over the game
    /// </summary>
    public class MetricSystemService : IMetricSystemService, IServiceExtender
    {
        /// <summary>
        /// The number of Seconds for the first time the save will need to occure after startup
        /// </summary>
        private const int DefaultSaveDataSeconds = 60;

        /// <summary>
        /// The character used to delimit the metric save items from one another
        /// </summary>
        private const byte MetricSaveDataDelimiter = 10;

        /// <summary>
        /// A Coroutine cached for running during the service
        /// </summary>
        public LocalSaveTimer saveTimer;

        /// <summary>
        /// Used to watch for metric data changes
        /// </summary>
        private bool hasMetricChanges;

        /// <summary>
        /// The root of the Metric heirarchy
        /// </summary>
        private MetricSystemData rootData;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetricSystemService"/> class.
        /// </summary>
        /// <param name="metricSystemPath">The path to save the metics</param>
        public MetricSystemService(string metricSystemPath)
        {
            Validation.CheckString(metricSystemPath, "metricSystemPath");

            this.MetricSystemPath = metricSystemPath;
        }

        /// <summary>
        /// The delegate used to define the save timer
        /// </summary>
        /// <returns>The enumerator of the game save coroutine</returns>
        public delegate IEnumerator LocalSaveTimer();

        /// <summary>
        /// Gets or sets the path where metrics are locally stored
        /// </summary>
        private string MetricSystemPath { get; set; }

        /// <summary>
        /// Called when the service is started
        /// </summary>
        /// <param name="serviceProvider">The service discovery used to locate dependant services</param>
        public void OnStart(IServiceDiscovery serviceProvider)
        {
            this.rootData = MetricSystemData.CreateRootNode();

            IGameEventService gameEventService = RalteroApplication.Instance.GetRequiredService<IGameEventService>();
            // Registered before loading, so loaded values and live events both go into the same
            // fresh root.
            gameEventService.RegisterAllGameEventsHandler(this.GameEventHandler);

            if (!Directory.Exists(this.MetricSystemPath))
            {
                try
                {
                    Directory.CreateDirectory(this.MetricSystemPath);
                }
                catch (Exception e)
                {
                    RalteroApplication.LogError(
                        string.Format(
                            "Unable to create directory for {0}: {1}", this.GetType().Name, this.MetricSystemPath), e);
                }
            }

            // Checked again because creation may have failed above, in which case load and
            // periodic save are skipped. OnStop and pause still attempt a save, and any failure is
            // logged.
            if (Directory.Exists(this.MetricSystemPath))
            {
                this.LoadPlayerGameData();
                ICoroutineService coroutineService = RalteroApplication.Instance.GetService<ICoroutineService>();

                // Add the timer for when the gameplay data should be saved
                if (coroutineService != null)
                {
                    coroutineService.StartCoroutine("Metric_System_Save_Timer", this.SaveDataTimer());
                }
                else
                {
                    RalteroApplication.LogWarning(
                        "Disabling load/save of metrics because depended service '{0}' is not available",
                        typeof(ICoroutineService).Name);
                }
            }
            else
            {
                RalteroApplication.LogWarning(
                    "Disabling load/save of metrics because the directory could not be created");
            }

            RalteroApplication.Instance.RalteroBehaviour.ApplicationStateChanged += this.HandleApplicationStateChanged;
            // Cleared after loading so values read back from disk alone do not trigger a save.
            this.hasMetricChanges = false;
        }

        /// <summary>
        /// Called when the service is stopped
        /// </summary>
        /// <param name="serviceProvider">The service discovery used to locate dependant services</param>
        public void OnStop(IServiceDiscovery serviceProvider)
        {
            IGameEventService gameEventService = RalteroApplication.Instance.GetRequiredService<IGameEventService>();
            gameEventService.UnregisterAllGameEventsHandler(this.GameEventHandler);

            RalteroApplication.Instance.RalteroBehaviour.ApplicationStateChanged -= this.HandleApplicationStateChanged;

            this.SavePlayerGameData();
        }

        /// <summary>
        /// A method used to update metrics where game event data is not used to update them
        /// </summary>
        /// <param name="id">The metric category and name to be included</param>
        /// <param name="value">
        /// The value to change the metric by
        /// </param>
        public void AddValueToMetric(MetricId id, MetricValue value)
        {
            Validation.CheckNotNull(id, "id");
            Validation.CheckNotNull(value, "value");

            // Each call is wrapped as an accumulator, so repeated calls for the same id add up
            // rather than overwrite.
            AccumulativeGameEventProperty accumulator = new AccumulativeGameEventProperty(value.Current);
            this.rootData.UpdateProperty(id, accumulator);

            this.hasMetricChanges = true;
        }

        public IList<string> GetAllCurrentMetricValues()
        {
            // Outside debug builds this returns null, not an empty list.
            if (RalteroApplication.Instance.IsDebug)
            {
                IList<string> returnList = new List<string>();

                IList<IMetricSystemDataProperty> allProperties = new List<IMetricSystemDataProperty>();
                this.rootData.GetAllChildrenProperties(ref allProperties);

                foreach (IMetricSystemDataProperty property in allProperties)
                {
                    returnList.Add(property.ToString());
                }

                return returnList;
            }

            return null;
        }

        /// <summary>
        /// A method used to listen to all game events, and update this system accordingly
        /// </summary>
        /// <param name="sender">The object that fired this event</param>
        /// <param name="args">The parameters that were passed into the sender</param>
        private void GameEventHandler(object sender, GameEventArgs args)
        {
            MetricPath destinationMetricPath = new MetricPath(args.GameEventMetricPath);

            foreach (string propertyName in args.PropertyNames)
            {
                MetricId metricId = new MetricId(destinationMetricPath, new MetricName(propertyName));

                this.rootData.UpdateProperty(metricId, args[propertyName]);
            }

            this.hasMetricChanges = true;
        }

        /// <summary>
        /// A method used to periodically store the game to the local disc
        /// </summary>
        /// <returns>The next time to run this coroutine</returns>
        private IEnumerator SaveDataTimer()
        {
            // Runs for the life of the coroutine. A custom saveTimer, when set, replaces the 60
            // second wait on the next cycle.
            while (true)
            {
                if (this.saveTimer != null)
                {
                    yield return this.saveTimer();
                }
                else
                {
                    yield return new WaitForSeconds(DefaultSaveDataSeconds);
                }

                this.SavePlayerGameData();
            }
        }

        /// <summary>
        /// Save the player's game data
        /// </summary>
        private void SavePlayerGameData()
        {
            if (this.hasMetricChanges)
            {
                try
                {
                    this.SavePlayerGameDataLocally();
                    // The flag is cleared only after a successful write, so a failed save is
                    // retried on the next tick.
                    this.hasMetricChanges = false;
                }
                catch (Exception e)
                {
                    RalteroApplication.LogError("Saving player Metric data", e);
                }
            }
        }

        private void SavePlayerGameDataLocally()
        {
            string filePath = Path.Combine(this.MetricSystemPath, "metrics.save");

            // The file is rewritten in full every time, with no appending.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            DataLogWriter writer = new DataLogWriter("writer", filePath, MetricSaveDataDelimiter, false);
            try
            {
                IList<IMetricSystemDataProperty> allProperties = new List<IMetricSystemDataProperty>();
                this.rootData.GetAllChildrenProperties(ref allProperties);

                foreach (IMetricSystemDataProperty metricProperty in allProperties)
                {
                    writer.WriteData(metricProperty.ToString());
                }
            }
            finally
            {
                writer.Flush();
                writer.Close();
            }
        }

        /// <summary>
        /// Load the player's game data.
        /// </summary>
        private void LoadPlayerGameData()
        {
            // Loaded in every build, since every build saves.
            try
            {
                this.LoadLocalPlayerGameData();
            }
            catch (Exception e)
            {
                RalteroApplication.LogWarning("Failed to load local player metric data: {0}", e.Message);
            }
        }

        private void LoadLocalPlayerGameData()
        {
            string filePath = Path.Combine(this.MetricSystemPath, "metrics.save");

            DataLogReader reader = new DataLogReader(filePath, MetricSaveDataDelimiter);
            // Splitting "a/b[kills]|12|" on these gives ["a/b","kills","12"]. An empty path or
            // name would shift these indexes.
            char[] delimiterCharacters = { '[', ']', '|' };

            while (reader.HasMoreData())
            {
                string currentId = reader.Read();
                string[] idValues = currentId.Split(delimiterCharacters, StringSplitOptions.RemoveEmptyEntries);

                MetricPath metricPath = new MetricPath(idValues[0]);
                MetricName metricName = new MetricName(idValues[1]);

                // Only Current is stored, so Base and Delta restart from the loaded value.
                ulong currentValue = ulong.Parse(idValues[2]);

                this.AddValueToMetric(new MetricId(metricPath, metricName), new MetricValue(currentValue));
            }
        }

        private void HandleApplicationStateChanged(object sender, ApplicationStateEventArgs e)
        {
            if (e.ApplicationState == ApplicationState.Paused)
            {
                this.SavePlayerGameData();
            }
        }
    }
}
