using System;
using Raltero.Utils.Diagnostics;

namespace Raltero.Utils.Queue
{
	/// <summary>
	/// Contains statistics about items inserted into and removed from a queue.
	/// </summary>
	public class QueueStats
	{
		/// <summary>
		/// Gets or sets the peak count of items at any point in the queue.
		/// </summary>
		public int PeakItems { get; set; }

		/// <summary>
		/// Gets or sets the number of gets that did not need wait, because an item was already in the queue.
		/// </summary>
		public int NonWaitGets { get; set; }

		/// <summary>
		/// Gets or sets the number of operations that were inserted to the queue that were able to enter without waiting due to space availability.
		/// </summary>
		public int NonWaitInserts { get; set; }

		/// <summary>
		/// Gets the number of get operations that resulted in waiting because the queue was empty.
		/// </summary>
		public IStatsCollector GetWaitStats { get; private set; }

		/// <summary>
		/// Gets the number of insert operations that resulted in waiting because the queue was full.
		/// </summary>
		public IStatsCollector InsertWaitStats { get; private set; }

		/// <summary>
		/// Statistics of the time between get requests.
		/// </summary>
		IStatsCollector lifetimeStats;

		/// <summary>
		/// Gets the last set time of the get request.
		/// </summary>
		DateTime lastGetTime;

		/// <summary>
		/// Last tick time for insertion time.
		/// </summary>
		DateTime lastInsertTime;

		/// <summary>
		/// Sets the timestamp of the get operation.
		/// </summary>
		public DateTime LastGetTime
		{
			set
			{
				// The first sample measures from construction time, because the constructor seeds
				// lastGetTime with the current time.
				this.lifetimeStats.Add( ( value - lastGetTime ).Ticks );
				this.lastGetTime = value;
			}
		}

		/// <summary>
		/// Gets or sets the timestamp of the insert operation.
		/// </summary>
		public DateTime LastInsertTime
		{
			get { return this.lastInsertTime; }
			set { this.lastInsertTime = value; }
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public QueueStats()
		{
			// Both timestamps start at the same value so the first intervals are measured from
			// creation.
			this.lastGetTime = this.lastInsertTime = DateTime.UtcNow;
			GetWaitStats = new StatsCollector( "queueGetWait" );
			InsertWaitStats = new StatsCollector( "queueInsertWait" );
			this.lifetimeStats = new StatsCollector( "queueLifetime" );
		}

		/// <summary>
		/// Called when an item is inserted into the queue.
		/// </summary>
		/// <param name="queueCount">The number of items after the insert has occurred.</param>
		/// <param name="startWaitTime">The timestamp of when the wait started for the insert, if applicable.</param>
		public void OnInsert( int queueCount, DateTime? startWaitTime )
		{
			// PeakItems only ever rises; nothing here lowers it.
			if ( queueCount > this.PeakItems )
			{
				this.PeakItems = queueCount;
			}

			//
			// Update the queue statistics.
			LastInsertTime = DateTime.UtcNow;

			// Null means the first insert attempt succeeded. Otherwise the recorded wait runs from
			// the first failed attempt to the current time.
			if ( !startWaitTime.HasValue )
			{
				NonWaitInserts++;
			}
			else
			{
				// The wait is recorded in ticks, where one tick is 100 ns, so a 2 ms wait adds
				// 20000.
				InsertWaitStats.Add( ( this.LastInsertTime - startWaitTime.Value ).Ticks );
			}
		}

		/// <summary>
		/// Called when an item is read from the queue.
		/// </summary>
		/// <param name="startWaitTime">The timestamp of when the wait started for the read, if applicable.</param>
		public void OnGet( DateTime? startWaitTime )
		{
			//
			// Update queue stats.
			this.LastGetTime = DateTime.UtcNow;

			if ( !startWaitTime.HasValue )
			{
				this.NonWaitGets++;
			}
			else
			{
				// This uses LastInsertTime, not the time of this get, so the recorded value
				// measures from the wait start to the most recent insert.
				GetWaitStats.Add( ( this.LastInsertTime - startWaitTime.Value ).Ticks );
			}
		}
	}
}
