using System.Collections.Generic;

namespace Raltero.Network {
	/// <summary>
	/// One news entry: its title and the link it opens.
	/// </summary>
	public class RalteroNewsfeedItem {
		public RalteroNewsfeedItem(string title, string link) {
			Title = title;
			Link = link;
		}

		public string Title { get; private set; }

		public string Link { get; private set; }
	}

	/// <summary>
	/// One promotion of the promo tracker, as the server sent it.
	/// </summary>
	public class RalteroPromoTrackerItem {
		public RalteroPromoTrackerItem(Dictionary<string, object> promotion) {
			Promotion = promotion;
		}

		public Dictionary<string, object> Promotion { get; private set; }
	}
}
