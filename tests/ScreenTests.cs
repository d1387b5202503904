/*
 * Covers the back key, settings, language switching, sessions and analytics, popups and fade
 * timing by driving the running app with key presses, messages and direct component calls. Back
 * presses Escape and runs one frame so the key is handled before the next assertion. Most checks
 * wait on activeSelf or a CanvasGroup alpha, because showing and hiding fade over several frames.
 */
using System.Collections;
using System.Linq;
using BookStore;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
	/// <summary>Back key, settings, languages, sessions and analytics, popups and screens.</summary>
	public class ScreenTests : AppTest
	{
		/// <summary>
		/// The back-key test reads this to see where navigation went.
		/// </summary>
		static string SceneName { get { return (string)Store.player.GetCurrentScene().data["name"]; } }

		static void Back()
		{
			UnityHost.PressKey(KeyCode.Escape);
			// Without this frame, assertions would run before any popup or scene reacts to the
			// key.
			UnityHost.Step();
		}

		static void Wait(System.Func<bool> condition) { Assert.True(Until(condition, 5f)); }

		[Fact]
		public void BackKeyClosesPopupsGoesBackThenOffersExit()
		{
			StartApp();
			Wait(() => Store.overlaySingleBookUI.activeSelf);
			Press("LanguagesButton");
			// The first press closes the languages popup; currentPopup clears at once while the
			// object is still fading out.
			Back();
			Assert.Null(Store.currentPopup);
			Wait(() => !Store.languagesPopup.gameObject.activeSelf);

			Send("Player", "GoToPage", 2);
			// On page 2 the IAP popup belongs to the player; Back closes it and the scene stays
			// main_menu.
			Send("BookEditorAPIHandler", "RecieveMessage", "method=IAPPopupShow");
			Assert.NotNull(Store.player.GetCurrentPopup());
			Back();
			Assert.Null(Store.player.GetCurrentPopup());
			Wait(() => !UIController.instance.priceText.gameObject.activeSelf);
			Assert.Equal("main_menu", SceneName);

			// A press while the book changes scenes is ignored.
			Find("Player").SendMessage("GoToPage", 0);
			Back();
			Assert.Equal("list", SceneName);
			Assert.False(Store.exitPopup.gameObject.activeSelf);

			// From list, Back returns to main_menu; there, with no popup open, Back opens the exit
			// popup, and Quit asks the host to quit.
			Back();
			Wait(() => SceneName == "main_menu");
			// A gate that hides itself once passed is no longer the popup the back key closes.
			Send("Player", "OpenLink", "https://example.com/");
			AnswerGate();
			Back();
			Assert.True(Store.exitPopup.gameObject.activeSelf);
			Store.exitPopup.Quit();
			Assert.True(UnityHost.quitRequested);
		}

		[Fact]
		public void SettingsSlidersSetVolumesAndShowDeviceId()
		{
			StartApp();
			var settings = Store.settingsPopup;
			// Music is started so the slider's effect on the playing source can be checked.
			Store.backgroundMusic.Play();
			var music = Find("BackgroundMusic").GetComponent<AudioSource>();
			Wait(() => Store.overlaySingleBookUI.activeSelf);
			Press("SettingsButton");
			AnswerGate();
			Assert.True(Until(() => settings.gameObject.activeSelf));
			// The settings show the device identifier and open with full volumes.
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, settings.deviceIdText.text);
			Assert.Equal(1f, settings.musicSlider.value);
			Assert.True(music.isPlaying);
			Assert.Equal(1f, music.volume);

			// Slider values are stored as preferences, and the music volume is applied to the
			// playing source at once.
			Slide("MusicSlider", "0.25");
			Slide("SfxSlider", "0.5");
			Assert.Equal(0.25f, Store.preferences.MusicVolume);
			Assert.Equal(0.5f, Store.preferences.SoundFXVolume);
			Assert.Equal(0.25f, music.volume);

			// The settings the gate's success showed are the popup the back key closes.
			Back();
			Wait(() => !settings.gameObject.activeSelf);
			// Changed while the popup is closed, the value appears on reopening, so the sliders
			// are read from preferences each time the popup shows.
			Store.preferences.SoundFXVolume = 0.75f;
			Press("SettingsButton");
			AnswerGate();
			Assert.Equal(0.25f, settings.musicSlider.value);
			Assert.Equal(0.75f, settings.sfxSlider.value);
		}

		[Fact]
		public void FirstStartTakesSystemLanguageAndChangesUpdateLocalizedParts()
		{
			// Set before start, so the first start picks Russian for the user, the localization
			// manager and the player locale "ru".
			Application.systemLanguage = SystemLanguage.Russian;
			StartApp();
			Assert.Equal("Russian", User.Language);
			Assert.Equal("Russian", LocalizationManager.CurrentLanguage);
			Assert.Equal("ru", Store.player.locale);

			Store.exitPopup.Show();
			Wait(() => Store.overlaySingleBookUI.activeSelf);
			Press("LanguagesButton");
			var label = Find("LocalizeLabelFont").GetComponent<LocalizeLabelFont>();
			var textImage = Find("LocalizeTextImage").GetComponent<LocalizeTextImage>();
			var buttonImage = Find("LocalizeButtonImage").GetComponent<LocalizeButtonImage>();
			var languages = Store.languagesPopup;
			// Russian uses font size 26 and index 1 of each localized part's tables; English below
			// uses 30, the default font and index 0.
			Assert.Equal(26, label.text.fontSize);
			Assert.True(textImage.langTextImages[1].textObject.activeSelf);
			Assert.False(textImage.langTextImages[0].textObject.activeSelf);
			Assert.Same(buttonImage.langImages[1].defaultSprite, buttonImage.btnDefaultImage.sprite);
			Assert.Equal("Russian", languages.languageText.text);
			Assert.Same(languages.buttons[1].flag, languages.flagImage.sprite);
			Assert.True(languages.buttons[1].activeBorder.activeSelf);

			// A different language shows the loading screen and updates every localized part at
			// once.
			Send("BookEditorAPIHandler", "RecieveMessage", "method=changeLocale locale=English");
			Assert.True(Store.loadingScreen.gameObject.activeSelf);
			Assert.Equal("English", User.Language);
			Assert.Equal(30, label.text.fontSize);
			Assert.Same(label.defaultFont, label.text.font);
			Assert.True(textImage.langTextImages[0].textObject.activeSelf);
			Assert.False(textImage.langTextImages[1].textObject.activeSelf);
			Assert.Same(buttonImage.langImages[0].pressedSprite, buttonImage.button.spriteState.pressedSprite);
			Assert.Equal("English", languages.languageText.text);
			Assert.Same(languages.buttons[0].flag, languages.flagImage.sprite);

			// The same language again shows no loading screen.
			Store.loadingScreen.Hide();
			Wait(() => !Store.loadingScreen.gameObject.activeSelf);
			Send("BookEditorAPIHandler", "RecieveMessage", "method=changeLocale locale=English");
			Assert.False(Store.loadingScreen.gameObject.activeSelf);

			// The Russian button makes the same switch as the message.
			Press("Button_ru");
			Assert.Equal("Russian", User.Language);
			Assert.Equal(26, label.text.fontSize);
			Assert.Equal("Russian", languages.languageText.text);
		}

		[Fact]
		public void SessionsAndAppEventsAreQueuedAndReported()
		{
			StartApp();
			Assert.Equal(1, User.Session);
			var reported = Reported();
			// Install is reported before the first session event, and open exactly once.
			Assert.True(System.Array.IndexOf(reported, "app/install") < System.Array.IndexOf(reported, "session"));
			// The engine's OnApplicationPause(false) at start reports the opening.
			Assert.Equal(1, reported.Count(e => e == "open"));
			// Synced events leave the queue, so the pause checks below see only new ones.
			Assert.True(Until(() => !EventNames().Contains("app/install") && !EventNames().Contains("open")), "the queued events were not synced");

			UnityHost.Pause(true);
			UnityHost.Pause(false);
			UnityHost.Pause(true);
			Assert.Equal(new[] { "pause", "resume", "pause" }, EventNames());
			// Each pause and resume is both queued and reported, in call order.
			Assert.Equal(new[] { "pause", "resume", "pause" }, Reported().Skip(reported.Length));

			// Away for up to 300 s is the same session; longer starts a new one.
			var go = Find("UserPreferences");
			// Deactivating and reactivating the object acts as leaving and returning; moving
			// timeStamp back 301 s puts the gap one second over the limit.
			go.SetActive(false);
			go.SetActive(true);
			Assert.Equal(1, User.Session);
			go.SetActive(false);
			UnityHost.SetField(User, "timeStamp", User.UnixTimeNow() - 301);
			go.SetActive(true);
			Assert.Equal(2, User.Session);
			// The new session event carries session 2 and an eventIndex of 0, and install is not
			// reported again.
			var session = Events().Last(e => (string)e["event"] == "session");
			Assert.Equal(2, ((Hashtable)session["params"])["session"]);
			Assert.Equal(0, session["eventIndex"]);
			Assert.Equal(1, Reported().Count(e => e == "app/install"));

			// Quitting reports and queues close, and leaves five prefs waiting to sync.
			UnityHost.Quit();
			Assert.Equal("close", Reported().Last());
			Assert.Contains("close", EventNames());
			Assert.Equal(5, User.prefsToSync.GetData().Count);
		}

		[Fact]
		public void LaunchMetricsMarkFirstAndSecondStart()
		{
			StartApp();
			Assert.Contains("app/first_start", Reported());
			Assert.DoesNotContain("app/second_start", Reported());

			// Clearing reported events before the restart leaves only the second start's metrics.
			AppMetrica.reported.Clear();
			Restart();
			var reported = Reported();
			Assert.Contains("app/second_start", reported);
			Assert.Contains("app/second_start_in_day", reported);
			Assert.DoesNotContain("app/first_start", reported);
			Assert.DoesNotContain("app/install", reported);
			Assert.Equal(2, User.Session);
		}

		[Fact]
		public void GatedPopupAlertAndLoadingScreen()
		{
			StartApp();
			// The settings popup waits for its gate; closing the gate runs onClose instead.
			var settings = Store.settingsPopup;
			bool closed = false;
			settings.onClose = () => closed = true;
			// Show on the settings popup opens the gate first; hiding the gate runs onClose and
			// leaves both hidden.
			settings.Show();
			Assert.True(Store.parentsGatePopup.gameObject.activeSelf);
			Assert.False(settings.gameObject.activeSelf);
			Store.parentsGatePopup.Hide();
			Wait(() => closed);
			Assert.False(settings.gameObject.activeSelf || Store.parentsGatePopup.gameObject.activeSelf);

			// A second press while the alert hides does not run the callback again.
			int pressed = 0;
			Store.alertPopup.Show("translate_of_name", "user_id", "name_of_app", () => pressed++);
			// The app-name key resolves to the title text.
			Assert.Equal("Story Book", Store.alertPopup.titleText.text);
			Store.alertPopup.OnButton();
			UnityHost.Step();
			Store.alertPopup.OnButton();
			Wait(() => !Store.alertPopup.gameObject.activeSelf);
			// The extra run lets any late callback appear before the count is checked.
			Run(0.3f);
			Assert.Equal(1, pressed);

			// A second Show only calls back; hidden over later frames it ends inactive and gives input back.
			var screen = Store.processingScreen;
			var events = Find("EventSystem").GetComponent<EventSystem>();
			int shown = 0;
			screen.Show(() => shown++);
			// The second Show runs its callback at once (10); the first runs when the show
			// completes, making 11, and input stays disabled meanwhile.
			screen.Show(() => shown += 10);
			Assert.Equal(10, shown);
			Assert.False(events.enabled);
			Wait(() => shown == 11);
			screen.Hide();
			// One frame after Hide the screen is still active while fading; once inactive, the
			// event system is enabled again.
			UnityHost.Step();
			Assert.True(screen.gameObject.activeSelf);
			Wait(() => !screen.gameObject.activeSelf);
			Assert.True(events.enabled);
		}

		[Fact]
		public void ShowRightAfterHideStaysVisibleWhileOtherFadesRunOn()
		{
			StartApp();
			var button = UIController.instance.rateBtn;
			var userId = Store.overlayUserId;
			Assert.True(Until(() => Store.overlaySingleBookUI.activeSelf));
			userId.Show(0f);
			button.Show(0.2f);
			Store.languagesPopup.Show();
			Store.exitPopup.Show();
			var languages = Store.languagesPopup;
			// All elements finish fading in before the hides start, so every hide begins from full
			// alpha.
			Wait(() => button.canvasGroup.alpha == 1f && languages.fadeScreen.alpha == 1f && Store.exitPopup.fadeScreen.alpha == 1f);

			userId.Hide(0.3f);
			button.Hide(0.3f);
			languages.Hide();
			Store.exitPopup.Hide();
			// Halfway through the fades, a Show stops only its own element's fade.
			UnityHost.Step(0.1f);
			UnityHost.Step(0.1f);
			button.Show(0.3f);
			languages.Show();
			Wait(() => !userId.gameObject.activeSelf && !Store.exitPopup.gameObject.activeSelf);
			Wait(() => button.canvasGroup.alpha == 1f && languages.fadeScreen.alpha == 1f);
			Assert.True(button.gameObject.activeSelf && languages.gameObject.activeSelf);
		}
	}
}
