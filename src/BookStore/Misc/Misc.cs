using UnityEngine;

namespace BookStore.Misc {
	public static class Misc {
		/// <summary>
		/// True unless the device reports no network at all.
		/// </summary>
		public static bool InternetAvailable()
		{
			return Application.internetReachability != NetworkReachability.NotReachable;
		}

		/// <summary>
		/// The system language's name, e.g. "English" or "Russian", as UserPreferences.Language
		/// stores it.
		/// </summary>
		public static string GetCurrentSystemLanguage()
		{
			return Application.systemLanguage.ToString();
		}
	}
}
