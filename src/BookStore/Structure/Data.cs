/*
 * Holds the parsed store catalogue: one Language per locale plus the in-app products keyed by id.
 * Parse builds it from an encoded byte blob and returns null when the root or the locale data is
 * malformed. LanguageSuffix selects which Language CurrentLanguageData returns. UpdateBooksData
 * writes server flags to book preferences and reorders the current language's first category, and
 * purchase state for in-app ids goes through the InAppPurchase entries.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

namespace BookStore.Structure
{
	public class Data
	{
		private static string retinaSuffix = null;
		
		public static string RetinaSuffix {
			get {
				if (retinaSuffix == null)
				{
					if (Mathf.Max(Screen.width, Screen.height) > 1200)
					{
						retinaSuffix = "@2x";
					}
					else
					{
						retinaSuffix = string.Empty;
					}
				}
				return retinaSuffix;
			}
		}

		public Dictionary<string, Language> languages;

		public Dictionary<string, InAppPurchase> inApps;

		public static Data Parse(byte[] bytes)
		{
			// A root that is not a table, a missing locales table, or any locale whose key is not
			// a string or whose value is not a table makes the whole parse return null.
			var table = BOR.Decode(bytes) as Hashtable;
			if (table == null) {
				return null;
			}
			var multilang = table["locales"] as Hashtable;
			if (multilang == null)
			{
				return null;
			}

			var ret = new Data();
			ret.languages = new Dictionary<string, Language>();

			foreach (DictionaryEntry pair in multilang)
			{
				var key  = pair.Key as string;
				var data = pair.Value as Hashtable;
				if (key == null || data == null)
				{
					return null;
				}
				
				ret.languages[key] = new Language(data);
			}

			// inApps stays null when the blob has no inapps table; entries are keyed by their own
			// id, which is the table key.
			var inapps = table["inapps"] as Hashtable;
			if (inapps != null) {
				ret.inApps = new Dictionary<string, InAppPurchase>();
				foreach (DictionaryEntry pair in inapps) {
					InAppPurchase value = new InAppPurchase(pair.Key as string, pair.Value as Hashtable);
					ret.inApps.Add(value.id, value);
				}
			}
			
			return ret;
		}

		/// <summary>
		/// Stores per-book server flags in preferences. Once the current language is loaded, books
		/// with an expiry are moved to the front of the first category, starting at index 2.
		/// </summary>
		public void UpdateBooksData (ArrayList dataList) {
			if (dataList == null || dataList.Count == 0)
				return;

			var newBooksFirst = new List<string>();
			for (var i = 0; i < dataList.Count; i++) {
				var book = dataList[i] as Hashtable;
				var key = book.Get<string>("key");
				if (string.IsNullOrEmpty(key))
					continue;

				if (book.ContainsKey("rate")) {
					var rate = book.GetFloat("rate");
					UserPreferences.instance.bookPrefs.Set("book-rate-" + key, rate);
				}

				if (book.ContainsKey("user_rate")) {
					// user_rate is read as an int with -1 as the fallback, and stored as a float.
					float userRate = book.GetInt("user_rate", -1);
					UserPreferences.instance.bookPrefs.Set("book-user-rate-" + key, userRate);
				}

				if (book.ContainsKey("purchased")) {
					var isPurchased = book.Get<bool>("purchased");
					UserPreferences.instance.bookPrefs.Set("is-purchased-" + key, isPurchased);
				}

				if (book.ContainsKey("favorite")) {
					var isLiked = book.Get<bool>("favorite");
					UserPreferences.instance.bookPrefs.Set("is-liked-" + key, isLiked);
				}

				if (book.ContainsKey("expires_at")) {
					var expires_at = book.GetInt("expires_at");
					UserPreferences.instance.bookPrefs.Set("expires-at-" + key, expires_at);

					// Only books with an expires_at value are moved forward, in the order they
					// appear in dataList.
					newBooksFirst.Add(key);
				}
			}

			var n = newBooksFirst.Count;
			if (n > 0 && CurrentLanguageData != null) {
				var currentBooksID = CurrentLanguageData.categories[0].booksID.ToList();

				// Example: first category [a, b, c, d] and books [x, c]. x goes to index 2, giving
				// [a, b, x, c, d]; then c is removed and put back at index 3, giving [a, b, x, c,
				// d].
				for (var i = 0; i < n; i++) {
					currentBooksID.Remove(newBooksFirst[i]);
					// A first category with fewer than 2 + i books takes the book at its end.
					currentBooksID.Insert(Mathf.Min(2 + i, currentBooksID.Count), newBooksFirst[i]);
				}
				CurrentLanguageData.categories[0].booksID = currentBooksID.ToArray();

				// Rebuilds the category's Book array so it follows the new id order.
				CurrentLanguageData.FillCategory(CurrentLanguageData.categories[0]);
			}
		}

		string _langSuffix;
		
		public string LanguageSuffix
		{
			get {
				return _langSuffix;
			}
			set {
				_langSuffix = value;
			}
		}

		/// <summary>
		/// Null when no languages are parsed, no suffix is set, or the suffix names no parsed
		/// language.
		/// </summary>
		public Language CurrentLanguageData {
			get {
				if (languages == null || LanguageSuffix == null || !languages.ContainsKey(LanguageSuffix)) {
					return null;
				}
				
				return languages[LanguageSuffix];
			}
		}

		/// <summary>
		/// Ids not in inApps count as not purchased and not checked.
		/// </summary>
		public bool GetIsPurchased(string purchasable) {
			if (this.inApps.ContainsKey(purchasable))
				return this.inApps[purchasable].IsPurchased;
			return false;
		}

		public bool GetIsChecked(string purchasable) {
			if (this.inApps.ContainsKey(purchasable))
				return this.inApps[purchasable].IsChecked;
			return false;
		}

		/// <summary>
		/// Ids not in inApps are ignored; for a known id the product is also marked checked,
		/// whatever isPurchased is.
		/// </summary>
		public void SetIsPurchased(string purchasable, bool isPurchased) {
			if (this.inApps.ContainsKey(purchasable)) {
				this.inApps[purchasable].IsPurchased = isPurchased;
				this.inApps[purchasable].IsChecked = true;
			}
		}
	}
}
