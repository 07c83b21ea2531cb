// this class represents all the data sent from a promo tracker json object
// which has a title, a balance and a list of promo tracker items. 
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network {
	public class RalteroPromoTracker : IEnumerable<RalteroPromoTrackerItem>, IRalteroPromoTracker {
		private const string TitleKey = "header_msg";
		private const string OodlesBalanceKey = "oodles_balance";
		private const string PromotionsKey = "promotions";

		private IList<RalteroPromoTrackerItem> items;
		
		public RalteroPromoTracker(Dictionary<string, object> promoTrackerData) {
			Validation.CheckNotNull(promoTrackerData, "promoTrackerData");
			
			items = new List<RalteroPromoTrackerItem>();
			
			// A header that is not a string becomes null rather than throwing.
			Title = promoTrackerData[TitleKey] as string;
			// The explicit unbox needs the balance boxed exactly as a long; a boxed int or double
			// throws.
			OodlesBalance = (long) promoTrackerData[OodlesBalanceKey];
			
			// gets a list of promotion items 
			IList<object> promotions = promoTrackerData[PromotionsKey] as IList<object>;
			// If promotions is absent the indexer throws, and if it is not an object list the
			// foreach fails on null.
			foreach (Dictionary<string, object> item in promotions) {
				items.Add(new RalteroPromoTrackerItem(item));
			}
		}
		
		
		public IEnumerator<RalteroPromoTrackerItem> GetEnumerator() {
			return items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public string Title { get; private set; }
		
		public long OodlesBalance { get; private set; }

	}
}
