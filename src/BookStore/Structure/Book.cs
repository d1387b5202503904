/*
 * Describes one catalog book, built from a Hashtable of server fields. The constructor copies the
 * scalar fields, maps the type string to the Type enum and builds screenshot paths for the
 * language current at construction. Per-book user state, such as purchase, like, rating, download
 * progress and reading stats, is stored in UserPreferences.instance.bookPrefs under keys ending in
 * the book key. Trial and full editions are linked through language.trialBooks, which maps trial
 * keys to full keys, and are resolved through language.booksCache.
 */
namespace BookStore.Structure
{
	using System.Collections;
	using UnityEngine;

	public class Book
	{
		/// <summary>
		/// The numeric values are explicit. The constructor never produces AllBooks.
		/// </summary>
		public enum Type
		{
			Book3D = 0,
			Book2D = 1, 
			InteractiveСartoon = 2,
			AllBooks = 3,
			AudioBook = 4,
			Undefined = 5
		}

		public string key;
		public string title;
		public string description;
		public bool isFree;
		public int screensCount;
		public Type type;
		public string author;
		public string keywords;
		public int version;
		public int imagesVersion;
		public string inapp;
		public Language language;
		public string[] screens;
		public string[] screensLite;

		public event System.Action<float> OnBookDownloadProgress;

		public Book(Hashtable data)
		{
			key = data.Get<string>("key");
			title = data.Get<string>("title");
			isFree = data.Get<bool>("is_free", false);
			screensCount = data.GetInt("screens_count", 0);
			imagesVersion = data.GetInt("images_version", 0);
			version = data.GetInt("version",0);
			description = data.Get<string>("description", null);
			author = data.Get<string>("author", null);
			inapp = data.Get<string>("inapp", null);
			keywords = data.Get<string>("keywords");
			
			// An unknown string, a missing type or a non-string value (which gives null through
			// the "as" cast) all become Undefined.
			switch(data["type"] as string)
			{
				case "2d_book":
					type = Type.Book2D;
					break;
				case "3d_book":
					type = Type.Book3D;
					break;
				case "audiobook":
					type = Type.AudioBook;
					break;
				case "interactive_cartoon":
					type = Type.InteractiveСartoon;
					break;
				default:
					type = Type.Undefined;
					break;
			}		

			// Both arrays have screens_count entries, so a count of 0 gives empty arrays. The
			// language is read once here, so the paths do not follow later language changes.
			screens = new string[screensCount];

			for (int i = 0; i < screensCount; i++) 
			{
				screens[i] = "/screens/" + UserPreferences.instance.Language + "/" + key + "-" + i + Data.RetinaSuffix + ".jpg";
			}
			screensLite = new string[screensCount];

			for (int i = 0; i < screensCount; i++) 
			{
				// Thumbnails differ from full screens only by the "thumb-" prefix before the key.
				screensLite[i] = "/screens/" + UserPreferences.instance.Language + "/" + "thumb-"+  key + "-" + i + Data.RetinaSuffix + ".jpg";
			}
		}	

        #region parameters

        public Prefs.Data BookPrefs
		{
			get
			{
				return UserPreferences.instance.bookPrefs;
			}
		}

		/// <summary>
		/// For a full book that has a trial, this reports the larger of its own progress and the
		/// trial's, for example 0.2 and 0.6 give 0.6. The setter stores its own value only and
		/// notifies listeners.
		/// </summary>
		public float DownloadProgress
		{
			get 
			{
				float progress = BookPrefs.Get<float>("book-download-progress-" + key, 0f);
				if (HasTrial)
				{
					return Mathf.Max(progress, GetTrialVersion.DownloadProgress);
				}
				return progress;
			}
			set
			{		
				BookPrefs.Set("book-download-progress-" + key, value);
				if (OnBookDownloadProgress != null) {
					OnBookDownloadProgress(value);
				}
			}
		}

		public string CoverPath
		{
			get 
			{
				return "/covers/" + UserPreferences.instance.Language + "/" + key + Data.RetinaSuffix + ".jpg";
			}
		}

		#region Buying

		public bool IsPurchased
		{
			get
			{
				return BookPrefs.Get<bool>("is-purchased-" + key, false);
			}
			// The purchase time is stamped only when the flag actually changes.
			set
			{
				Debug.Log("Set up as purchased");
				if ( BookPrefs.Get<bool>("is-purchased-" + key, false) != value )
				{

					BookPrefs.Set("is-purchased-" + key, value);
					BookPrefs.Set("purchase-time-" + key, UserPreferences.instance.UnixTimeNow());
				}
			}
		}

		public int PurchaseTime
		{
			get
			{
				return BookPrefs.Get<int>("purchase-time-" + key,0);
			}
		}

		#endregion

		public bool IsLowQuality
		{
			get
			{
				return BookPrefs.Get<bool>("is-lowres-" + key, false);
			}
			set
			{
				if ( IsLowQuality != value )
				{
					BookPrefs.Set("is-lowres-" + key, value);
				}
			}
		}

		#region Rate

		public float Rate
		{
			get
			{
				return BookPrefs.Get<float>("book-rate-" + key, 0f);
			}
		}

		/// <summary>
		/// A value of -1 means the user has not rated the book. A change stores the rating time,
		/// sends book/rate and forwards the rating to RateBook.
		/// </summary>
		public float UserRate
		{
			get
			{
				return BookPrefs.Get<float>("book-user-rate-" + key, -1f);
			}
			set
			{
				if ( BookPrefs.Get<float>("book-user-rate-" + key, -1f) != value )
				{
					BookPrefs.Set("book-user-rate-" + key, value);
					BookPrefs.Set("book-user-rate-time-" + key, UserPreferences.instance.UnixTimeNow());
					UserPreferences.instance.SetEvent("book/rate", key, null, null, new Hashtable().AddValues("rate", value));
					UserPreferences.instance.RateBook(key, value);
				}
			}
		}

		#endregion

		#region Like
		public bool IsLiked
		{
			get
			{
				return BookPrefs.Get<bool>("is-liked-" + key, false);
			}
			// A change stores the time, updates the account favorite, raises onLikeChange and
			// sends book/favorite, in that order.
			set
			{
				if ( BookPrefs.Get<bool>("is-liked-" + key, false) != value )
				{
					BookPrefs.Set("is-liked-" + key, value);
					BookPrefs.Set("liked-time-" + key, UserPreferences.instance.UnixTimeNow());					
					AccountManager.instance.SetFavorite( key, value, null);

					if (onLikeChange != null) {
						onLikeChange();
					}
					UserPreferences.instance.SetEvent("book/favorite", key, null, null, new Hashtable().AddValues("favorite", value));
				}
			}
		}

		public event System.Action onLikeChange;

		public int LikedTime
		{
			get
			{
				return BookPrefs.Get<int>("liked-time-" + key, 0);
			}
		}
		#endregion


		public bool IsUpdated
		{
			get
			{
				// When no version is stored, the default is the current version, so a
				// never-downloaded book reads as not updated.
				return BookPrefs.Get<int>("book-version-" + key, version) != version;
			}
		}

		public int DownloadedVersion
		{
			get
			{
				return BookPrefs.Get<int>("book-version-" + key, version);
			}
			set
			{
				BookPrefs.Set("book-version-" + key, value);
				BookPrefs.Set("book-download-time-" + key, UserPreferences.instance.UnixTimeNow() );
			}
		}

		public int DownloadedTime
		{
			get
			{
				return BookPrefs.Get<int>("book-download-time-" + key, 0);
			}
		}
		#region Reading stats

		/// <summary>
		/// Adds the page to the stored list if it is new and returns the number of distinct pages
		/// seen. For example, with [0, 1] stored, page 1 returns 2 and page 3 returns 3.
		/// </summary>
		public int GetReadPagesCount(int currentReadPage)
		{

			var readPages = BookPrefs.Get<System.Collections.Generic.List<int>>("book-savedPages-" + key, null);
			if (readPages == null)
			{
				readPages = new System.Collections.Generic.List<int>();		
			}

			if (!readPages.Contains(currentReadPage))
			{
				readPages.Add(currentReadPage);		
				BookPrefs.Set("book-savedPages-" + key, readPages);
			}
			
			return readPages.Count;
		}

		public bool IsNew
		{
			get
			{
				return BookPrefs.Get<bool>("book-is-new-" + key, true);
			}
			set
			{
				if ( IsNew != value )
				{
					BookPrefs.Set("book-is-new-" + key, value);
				}
			}
		}

		public bool CanTryRead
		{
			get
			{
				return !isFree && !IsPurchased && HasTrial;
			}
			set
			{
				if ( IsNew != value )
				{
					BookPrefs.Set("book-can-try-read" + key, value);
				}
			}
		}

		public int ReadsCount
		{
			get
			{
				return BookPrefs.Get<int>("book-reads-count-" + key, 0);
			}
			set
			{
				BookPrefs.Set("book-reads-count-" + key, value);				
			}
		}

		public bool IsReadBook
		{
			get
			{
				return BookPrefs.Get<bool>("is-read-" + key, false);
			}
			set
			{
				BookPrefs.Set("is-read-" + key, true);
				BookPrefs.Set("read-time-" + key, UserPreferences.instance.UnixTimeNow() );
			}
		}

		public int ReadTime
		{
			get
			{
				return BookPrefs.Get<int>("read-time-" + key, 0);
			}
		}

		#endregion

		/// <summary>
		/// True when the key is a key of trialBooks, which means this book is a trial edition.
		/// Without a language it is false.
		/// </summary>
		public bool IsTrial
		{
			get
			{
				if (language != null)
				{
				  if (language.trialBooks.ContainsKey(key)) 
				  {
					return true;
				  }					
				}
				return false;
			}
		}

		/// <summary>
		/// True when the key is a value of trialBooks, which means this is a full book that has a
		/// trial edition.
		/// </summary>
		public bool HasTrial
		{
			get
			{				
				if (language != null)
				{
				 if (language.trialBooks.ContainsValue(key)) 
				  {
				
					return true;
				  }					
				}
				return false;
			}
		}

		public bool IsTempFree
		{
			get
			{
				// The default expiry of 0 means that a book with no stored expiry is never
				// temporarily free.
				return BookPrefs.Get<int>("expires-at-" + key, 0) > UserPreferences.instance.UnixTimeNow();
			}
		}

		public int TempFreeDaysLeft
		{
			get
			{
				if ( !IsTempFree )
				{
					return 0;
				}
				// Remaining seconds are divided by 86400, rounded up and capped at 7. For example,
				// 90000 seconds gives 1.04, which becomes 2 days.
				return Mathf.Min(7, Mathf.CeilToInt((BookPrefs.Get<int>("expires-at-" + key, 0) - UserPreferences.instance.UnixTimeNow())/((float)(60 * 60 * 24) )));
			}
		}

		public Book GetFullVersion
		{
			get
			{
				if (this.IsTrial) 
				{
					// A trial key maps to its full key, which is then looked up in booksCache.
					return language.booksCache[language.trialBooks[this.key]];
				}
				return this;
			}
		}

		public Book GetTrialVersion
		{
			get
			{
				if (HasTrial) 
				{
					// Linear search for the first trial whose mapped full key is this book's key.
					// Returns null when this book has no trial.
					foreach (var pair in language.trialBooks) 
					{
						if (pair.Value == this.key) 
						{
							return language.booksCache[pair.Key];					
						}
					}	
				}
				return null;			
			}
		}


        #endregion
    }
}
