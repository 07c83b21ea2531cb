// this class represents the Json object TimerData which has three keys
// showTimer, secondsRemaining and timerLabel. 
using System;
using System.Collections.Generic;
using Raltero.Api;

namespace Raltero.Network {
	public class RalteroTimer: IRalteroTimer {
		public const string SecondsRemainingKey = "secondsRemaining";
		public const string ShowTimerKey = "showTimer";
		public const string TimerLabelKey = "timerLabel";

		public RalteroTimer(bool showTimer, long secondsRemaining, Dictionary<string, object> label) {
			// Rebuilds the timer as its JSON-shaped dictionary so the getters below read it the
			// same way as server data.
			TimerDictionary = new Dictionary<string, object>();
			TimerDictionary.Add(ShowTimerKey, showTimer);
			TimerDictionary.Add(SecondsRemainingKey, secondsRemaining);
			TimerDictionary.Add(TimerLabelKey, label);
			// A null label still gives a RalteroLabel, whose getters then depend on how
			// ConvertToString treats a null dictionary.
			TimerLabel = new RalteroLabel(TimerDictionary[TimerLabelKey] as Dictionary<string, object>);
		}

		public Dictionary<string, object> TimerDictionary { get; private set; }
		
		public IRalteroLabel TimerLabel { get; private set; }
		
		/// <summary>
		/// A missing key or a value that is not a boxed long yields 0 instead of throwing.
		/// </summary>
		public long SecondsRemaining {
			get {
				if (TimerDictionary.ContainsKey(SecondsRemainingKey)) {
					try {
						return (long)TimerDictionary[SecondsRemainingKey];
					} catch (Exception) {
						return 0;
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// A missing key or a value that is not a boxed bool yields false, which hides the timer.
		/// </summary>
		public bool ShowTimer {
			get {
				if (TimerDictionary.ContainsKey(ShowTimerKey)) {
					try {
						return (bool)TimerDictionary[ShowTimerKey];
					} catch (Exception) {
						return false;
					}
				}
				return false;
			}
		}
	}
}
