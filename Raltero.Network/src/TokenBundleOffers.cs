using Raltero.Utils;
using Raltero.Api;
using System;
using System.Collections.Generic;

namespace Raltero.Network
{
	/// <summary>
	/// Token bundle offers.
	/// </summary>
	public class TokenBundleOffers : IEnumerable<TokenBundle>, IEquatable<ITokenBundleOffers>, ITokenBundleOffers
	{
		/// <summary>
		/// The response result key.
		/// </summary>
		private const string ResponseResultKey = "result";

		/// <summary>
		/// The result token offers key.
		/// </summary>
		private const string ResultTokenOffersKey = "tokenOffers";

		/// <summary>
		/// The result token sale URL key.
		/// </summary>
		private const string ResultTokenSaleUrlKey = "tokenSaleUrl";

		/// <summary>
		/// The token sale seconds remaining key.
		/// </summary>
		private const string TokenSaleSecondsRemainingKey = "tokenSaleSecondsRemaining";

		/// <summary>
		/// The bundles.
		/// </summary>
		private List<TokenBundle> bundles;

		/// <summary>
		/// Gets or sets the token sale URL.
		/// </summary>
		/// <value>The token sale URL.</value>
		public string SaleImageUrl { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance has a timer.
		/// </summary>
		/// <value><c>true</c> if this instance has timer; otherwise, <c>false</c>.</value>
		public bool HasTimer
		{
			get { return hasTimer; }
		}

		/// <summary>
		/// Indicates whether this <see cref="TokenBundleOffers"/> has timer.
		/// </summary>
		private bool hasTimer;

		/// <summary>
		/// Gets time remaining in seconds.
		/// </summary>
		/// <value>The token sale seconds remaining.</value>
		public long TokenSaleSecondsRemaining
		{
			get
			{
				// Seconds are taken from local wall-clock ticks, so changing the device clock
				// shifts the countdown by the same amount.
				var seconds = DateTime.Now.Ticks/TimeSpan.TicksPerSecond; 
				// Remaining time is the server value minus seconds elapsed since parsing; for
				// example 600 from the server and 45 seconds later gives 555.
				var finalSeconds =  startValueOfSecondsTillEnd - (seconds - originalStartSecond);
				// Clamped so callers never see a negative countdown once the sale has ended.
				return finalSeconds > 0 ? finalSeconds :  0;
			}
		}

		/// <summary>
		/// The start value of seconds till end.
		/// </summary>
		private long startValueOfSecondsTillEnd;

		/// <summary>
		/// The original start second.
		/// </summary>
		private long originalStartSecond;

		/// <summary>
		/// Gets a value indicating whether this instance has platform products.
		/// </summary>
		/// <value><c>true</c> if this instance has platform products; otherwise, <c>false</c>.</value>
		public bool HasPlatformProducts
		{
			get
			{
				// An empty offer list yields true, because no bundle is missing a platform
				// product.
				foreach (var tokenBundle in bundles)
				{
					// A single bundle with no platform product makes the whole offer set report
					// false.
					if(tokenBundle.PlatformProduct == null)
					{
						return false;
					}
				}
				
				return true;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Raltero.Network.TokenBundleOffers"/> class.
		/// </summary>
		/// <param name="pcr">Pcr.</param>
		public TokenBundleOffers (ProxyClientResponse pcr)
		{
			Validation.CheckNotNull(pcr, "pcr");

			CreateFromResponse(pcr.Response);
		}

		/// <summary>
		/// Creates from response.
		/// </summary>
		/// <param name="response">Response.</param>
		private void CreateFromResponse (Dictionary<string, object> response)
		{
			// The indexer throws KeyNotFoundException when "result" is absent, and a present value
			// that is not a dictionary reaches the ArgumentException below.
			var result = response[ResponseResultKey] as Dictionary<string, object>;

			if (result == null)
			{
				throw new ArgumentException("Expecting result information in response");
			}

			// The sale URL is optional and stays null when the key is absent.
			if(result.ContainsKey(ResultTokenSaleUrlKey))
			{
				SaleImageUrl = result[ResultTokenSaleUrlKey] as string;
			}

			// Unlike the sale URL, the offers key is required; a missing key throws from the
			// indexer.
			var offers = result[ResultTokenOffersKey] as IList<object>;
			
			if (offers == null)
			{
				throw new ArgumentException("Expecting tokenOffers information in response");
			}

			bundles = new List<TokenBundle>();

			foreach (var offer in offers)
			{
				// Each offer must be a dictionary; any other element type throws
				// InvalidCastException.
				bundles.Add(new TokenBundle((Dictionary<string, object>)offer));
			}

			// The countdown baseline is taken after the bundles are built, so
			// TokenSaleSecondsRemaining measures from the end of parsing.
			originalStartSecond = DateTime.Now.Ticks/TimeSpan.TicksPerSecond;
			if(result.ContainsKey(TokenSaleSecondsRemainingKey))
			{
				// Convert.ToInt32 throws OverflowException for values outside the int range, even
				// though the field is a long.
				startValueOfSecondsTillEnd = Convert.ToInt32( result[TokenSaleSecondsRemainingKey] );
				hasTimer = true;
			}
		}

		#region IEnumerable implementation

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		/// <returns>The enumerator.</returns>
		public IEnumerator<TokenBundle> GetEnumerator ()
		{
			return bundles.GetEnumerator();
		}

		#endregion

		#region IEnumerable implementation

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		/// <returns>The enumerator.</returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
		{
			// Routes the non-generic enumerator through the generic one so both walk the same
			// list.
			return GetEnumerator();
		}

		#endregion

		#region Object overrides

		/// <summary>
		/// Serves as a hash function for a <see cref="Raltero.Network.TokenBundleOffers"/> object.
		/// </summary>
		/// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
		public override int GetHashCode ()
		{
			int hash = 0;
			foreach (var offer in bundles)
			{
				hash ^= EqualityComparer<string>.Default.GetHashCode(offer.ProductId);
			}
			return hash;
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="Raltero.Network.TokenBundleOffers"/>.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> to compare with the current <see cref="Raltero.Network.TokenBundleOffers"/>.</param>
		/// <returns><c>true</c> if the specified <see cref="object"/> is equal to the current
		/// <see cref="Raltero.Network.TokenBundleOffers"/>; otherwise, <c>false</c>.</returns>
		public override bool Equals (object obj)
		{
			var other = obj as ITokenBundleOffers;
			if(other == null)
			{
				return false;
			}

			return Equals(other);
		}

		#endregion

		#region IEquatable implementation

		/// <summary>
		/// Determines whether the specified <see cref="Raltero.Api.ITokenBundleOffers"/> is equal to the current <see cref="System.Object"/>.
		/// </summary>
		/// <param name="offers">The <see cref="Raltero.Api.ITokenBundleOffers"/> to compare with the current <see cref="System.Object"/>.</param>
		public bool Equals (ITokenBundleOffers offers)
		{
			// A set that repeats a product id is not equal.
			var map = new Dictionary<string, int>();
			foreach (var offer in offers)
			{
				if (map.ContainsKey(offer.ProductId))
				{
					return false;
				}
				map.Add(offer.ProductId, 1);
			}

			// If the counts are not the same then not equal
			if(map.Count != bundles.Count)
			{
				return false;
			}

			// If all the ids are not in the other offer then not equal
			foreach (var thisOffer in this)
			{
				if(!map.ContainsKey(thisOffer.ProductId))
				{
					return false;
				}
			}

			return true;
		}

		#endregion
	}
}
