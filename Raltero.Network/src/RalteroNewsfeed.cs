// this class represents all the data sent from a newsfeed json object
// which is a list of newsfeed items. 
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network {
	public class RalteroNewsfeed : IEnumerable<RalteroNewsfeedItem>, IRalteroNewsfeed {
		private IList<RalteroNewsfeedItem> items;

		/// <summary>
		/// Throws on a null list; any element that is not a string-keyed dictionary fails the
		/// foreach cast.
		/// </summary>
		public RalteroNewsfeed(IList<object> newsFeedItems) {
			Validation.CheckNotNull(newsFeedItems, "newsFeedItems");
			
			items = new List<RalteroNewsfeedItem>();
			
			// for each item in the list, create an item of type RalteroNewsfeedItem and put it in the items list
			foreach (Dictionary<string, object> item in newsFeedItems) {
				// A missing title or link key throws; a value that is present but not a string
				// becomes null.
				items.Add(new RalteroNewsfeedItem(item["title"] as string, item["link"] as string));
			}
		}

		/// <summary>
		/// Indexes straight into the list, so the index must be within 0 to Count - 1.
		/// </summary>
		public RalteroNewsfeedItem this[int index] { get { return items[index]; } }

		public IEnumerator<RalteroNewsfeedItem> GetEnumerator() {
			return items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		
		public int Count { get { return items.Count; } }
	}
}
