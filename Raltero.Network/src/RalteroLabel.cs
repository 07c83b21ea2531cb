using UnityEngine;
using System.Collections.Generic;
using Raltero.Utils;
using Raltero.Api;

// this class represents the Json label which derived from the timer dictionary
// which has text and color keys only. The text is used to tag the timer.
namespace Raltero.Network {
	/// <summary>
	/// Wraps the label dictionary as given, without copying it, so any later edit to that
	/// dictionary shows up in Text and Color.
	/// </summary>
	public class RalteroLabel : IRalteroLabel {
		private const string TextKey = "text";
		private const string ColorKey = "color";
		
		public RalteroLabel(Dictionary<string, object> label) {
			Label = label; 
		}

		public Dictionary<string, object> Label { get; private set; }
		
		public string Text {
			get { return ValueConversion.ConvertToString(Label, TextKey, ""); }
		}
		
		public string Color {
			// Falls back to white when the colour key is missing.
			get { return ValueConversion.ConvertToString(Label, ColorKey, "#FFFFFF"); }//default is white color
		}
	}
}
