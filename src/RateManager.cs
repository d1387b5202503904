/*
 * Decides when to show the rate button and rate popup each time the dino list scene loads, using
 * counters and flags kept in user preferences. Every flag setter saves the preferences at once, so
 * the flags persist across sessions. Each of the four popup conditions is used up once, in order,
 * and the popup appears at most once per session. GoToStore marks the app as rated, which stops
 * all further prompts.
 */
using BookStore;
using BookStore.Misc;
using UnityEngine;

public class RateManager : MonoBehaviour {

	[SerializeField] UserPreferences _userPreferences = null;
	bool _isRateBtnShownInSession = false;
	bool _isRateShownInSession = false;
	public bool isRateBtnShownInSession { get { return _isRateBtnShownInSession; } }
	[HideInInspector]
	public static RateManager instance = null;
	public BaseUnityUIElement rateBtn;
	public RatePopup ratePopup;

	void Awake() {
		instance = this;
	}

	void Start() {
		ScenesManager.onDinoListSceneLoaded += ShowRateInAvailable;
	}

	/// <summary>
	/// Once the stored key exists, its value decides. Otherwise, from session 2 after at least one
	/// dino entry, the getter stores true, so the button stays enabled from then on.
	/// </summary>
	bool canShowRateBtn {
		get {
			if (_userPreferences.prefs.HasKey("show_rate_button")) {
				return _userPreferences.prefs.Get<bool>("show_rate_button");
			} else if (_userPreferences.Session > 1 && _userPreferences.dinoEnterCountInSession > 0) {
				canShowRateBtn = true;
				return true;
			}
			return false;
		}
		set {
			_userPreferences.prefs.Set("show_rate_button", value);
			_userPreferences.Save();
		}
	}
	bool _canShowFirstRate {
		get {
			// A missing key counts as true. This needs session 2 or later and at least two dino
			// entries in this session.
			if (_userPreferences.prefs.Get<bool>("show_native_first_rate", true) && _userPreferences.dinoEnterCountInSession > 1 && _userPreferences.Session > 1) return true;
			return false;
		}
		set {
			_userPreferences.prefs.Set("show_native_first_rate", value);
			_userPreferences.Save();
		}
	}
	bool _canShowSecondRate {
		get {
			if (_userPreferences.prefs.Get<bool>("show_native_second_rate", true) && _userPreferences.isBuyingUser) return true;
			return false;
		}
		set {
			_userPreferences.prefs.Set("show_native_second_rate", value);
			_userPreferences.Save();
		}
	}
	bool _canShowThirdRate {
		get {
			// For example, session 16 qualifies but session 15 does not.
			if (_userPreferences.prefs.Get<bool>("show_native_third_rate", true) && _userPreferences.Session > 15) return true;
			return false;
		}
		set {
			_userPreferences.prefs.Set("show_native_third_rate", value);
			_userPreferences.Save();
		}
	}
	bool _canShowFourthRate {
		get {
			if (Application.platform == RuntimePlatform.Android && _userPreferences.prefs.Get<bool>("show_native_fourth_rate", true) && _userPreferences.Session > 31) return true;
			return false;
		}
		set {
			_userPreferences.prefs.Set("show_native_fourth_rate", value);
			_userPreferences.Save();
		}
	}

	public void ShowRateInAvailable() {
		if (_userPreferences.isRated) return;
		if (!_userPreferences.likeApp) return;
		if (!Misc.InternetAvailable()) return;
		if (canShowRateBtn) {
			rateBtn.Show(.5f);
			_isRateBtnShownInSession = true;
		}

		// The button may show even after the popup has appeared this session. Only the popup is
		// gated from here on.
		if (_isRateShownInSession) return;
		if (!_userPreferences.isStartFromDino) return;
		if (!_canShowFirstRate && !_canShowSecondRate && !_canShowThirdRate && !_canShowFourthRate) return;
		ShowRatePopup();
	}

	public void ShowRatePopup() {
		ratePopup.Show();
		// Only the first condition that holds is cleared. For example, a buying user in session 20
		// whose first condition is spent clears the second, and the third stays for a later
		// session.
		if (_canShowFirstRate) {
			_canShowFirstRate = false;
		} else if (_canShowSecondRate) {
			_canShowSecondRate = false;
		} else if (_canShowThirdRate) {
			_canShowThirdRate = false;
		} else if (_canShowFourthRate) {
			_canShowFourthRate = false;
		}
		_isRateShownInSession = true;
	}

	public void OnRateBtnPress() {
		// Opens the popup without using up any condition or setting the session flag.
		ratePopup.Show();
	}

	public void GoToStore() {
		Preferences.instance.RateUs = true;
		Preferences.instance.Save();
		// isRated makes ShowRateInAvailable return early from now on.
		_userPreferences.isRated = true;
		_userPreferences.Save();
		// Both branches open the same page. Other platforms open nothing but are still marked as
		// rated.
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			Application.OpenURL($"https://app.example/s/gi3ta?lang={UserPreferences.instance.Language}");
		} else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.OSXEditor) {
			Application.OpenURL($"https://app.example/s/gi3ta?lang={UserPreferences.instance.Language}");
		}
	}
}
