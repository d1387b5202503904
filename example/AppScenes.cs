// The host's part: builds the app's scenes in code with the real classes and the field values a
// Unity scene file would hold (private [SerializeField] fields are set the way the loader sets them).
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.EventSystems;
using BookStore;
using BookStore.Misc;
using BookStore.Single;
using BookStore.Structure;
using BookPlayer;

namespace Example
{
	/// <summary>
	/// Registers one builder per scene index with UnityHost and builds each scene's objects in
	/// code. Every field a component reads is set before that component's object becomes active.
	/// </summary>
	public static class AppScenes
	{
		/// <summary>
		/// One id serves as the billing component's non-consumable id, the InAppPurchase id and its
		/// googleplay entry, so those three always match.
		/// </summary>
		public const string InAppId = "single.book";
		public static string backendUrl;

		/// <summary>
		/// backendUrl is stored first because BuildStore reads it when it runs. Index 0 builds the
		/// download screen, 1 the splash and 2 the store.
		/// </summary>
		public static void Register(string url)
		{
			backendUrl = url;
			UnityHost.RegisterScene(0, BuildObb);
			UnityHost.RegisterScene(1, BuildSplash);
			UnityHost.RegisterScene(2, BuildStore);
		}

		/// <summary>
		/// Root adds every object it creates to this list. Only BuildStore clears the list and
		/// walks it to activate the objects.
		/// </summary>
		static readonly System.Collections.Generic.List<GameObject> roots = new System.Collections.Generic.List<GameObject>();

		/// <summary>
		/// The object is created inactive, so the Awake of components added to it is held back
		/// until the builder has filled their fields and then activates it.
		/// </summary>
		static GameObject Root(string name)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			roots.Add(go);
			return go;
		}

		/// <summary>
		/// Children are active by default, but they only wake once every ancestor is active.
		/// </summary>
		static GameObject Child(string name, GameObject parent, bool active = true)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform);
			go.SetActive(active);
			return go;
		}

		static Text Label(string name, GameObject parent, string text = "")
		{
			var label = Child(name, parent).AddComponent<Text>();
			label.text = text;
			return label;
		}

		static Button ButtonOn(string name, GameObject parent, UnityAction onClick)
		{
			var button = Child(name, parent).AddComponent<Button>();
			button.onClick.AddListener(onClick);
			return button;
		}

		/// <summary>
		/// Exactly four Image children are made here, and that becomes the length of each
		/// Preloader's dots array.
		/// </summary>
		static Image[] Dots(GameObject parent)
		{
			var dots = new Image[4];
			for (int i = 0; i < dots.Length; i++)
				dots[i] = Child("Dot" + i, parent).AddComponent<Image>();
			return dots;
		}

		static void BuildObb()
		{
			// The DownloadObb root is activated only after its preloader is assigned, so its Awake
			// already sees that reference.
			var obb = Root("DownloadObb").AddComponent<DownloadObb>();
			var preloader = Child("Preloader", obb.gameObject).AddComponent<Preloader>();
			preloader.dots = Dots(preloader.gameObject);
			obb.preloader = preloader;
			obb.gameObject.SetActive(true);
		}

		static void BuildSplash()
		{
			var splash = Root("Splash").AddComponent<Splash>();
			// The video plane starts inactive. Each platform gets its own clip, and all of it is
			// set before the splash root wakes.
			splash.videoPlane = Child("VideoPlane", splash.gameObject, false);
			splash.videoPlayer = Child("VideoPlayer", splash.gameObject).AddComponent<VideoPlayer>();
			splash.iosSplashClip = new VideoClip(1.5);
			splash.androidSplashClip = new VideoClip(1.0);
			splash.gameObject.SetActive(true);
		}

		/// <summary>
		/// This is the wiring shared by every BasePopup: the store, a CanvasGroup on the root as
		/// fadeScreen, and a Content child. The BuildStore activation loop skips BasePopup roots,
		/// so popups stay inactive until something shows them.
		/// </summary>
		static T Popup<T>(string name, BookStore.BookStore store) where T : BasePopup
		{
			var go = Root(name);
			var popup = go.AddComponent<T>();
			popup.bookStore = store;
			popup.fadeScreen = go.AddComponent<CanvasGroup>();
			popup.content = Child("Content", go).transform;
			return popup;
		}

		/// <summary>
		/// UI elements get a CanvasGroup on their own root. Like popups, they are left inactive by
		/// BuildStore's activation loop.
		/// </summary>
		static T Element<T>(string name) where T : BaseUnityUIElement
		{
			var go = Root(name);
			var element = go.AddComponent<T>();
			element.canvasGroup = go.AddComponent<CanvasGroup>();
			return element;
		}

		static void BuildStore()
		{
			// Clearing drops the roots of scenes built earlier, so the activation loop at the end
			// touches only this scene's objects.
			roots.Clear();
			var store = Root("SingleStore").AddComponent<SingleStore>();
			var userPreferences = Root("UserPreferences").AddComponent<UserPreferences>();
			var preferences = Root("Preferences").AddComponent<Preferences>();
			var assetsManager = Root("AssetsManager").AddComponent<AssetsManager>();
			var billing = Root("Billing").AddComponent<Billing>();
			var accountManager = Root("AccountManager").AddComponent<AccountManager>();
			var player = Root("Player").AddComponent<Player>();

			Root("EventSystem").AddComponent<EventSystem>();
			var storeCanvas = Root("StoreCanvas").AddComponent<Canvas>();
			var storeRect = storeCanvas.gameObject.AddComponent<RectTransform>();

			var loadingScreen = Root("LoadingScreenDino").AddComponent<LoadingScreenDino>();
			loadingScreen.canvasGroup = loadingScreen.gameObject.AddComponent<CanvasGroup>();
			// The four dots are created under the loading screen root beside the Preloader child,
			// not under the Preloader itself.
			Child("Preloader", loadingScreen.gameObject).AddComponent<Preloader>().dots = Dots(loadingScreen.gameObject);
			var processingScreen = Root("LoadingScreen").AddComponent<LoadingScreen>();
			processingScreen.canvasGroup = processingScreen.gameObject.AddComponent<CanvasGroup>();

			var music = Root("BackgroundMusic").AddComponent<BackgroundMusic>();
			music.audioClip = new AudioClip();
			music.bookStore = store;

			var gate = Popup<ParentsGatePopup>("ParentsGatePopup", store);
			gate.questionText = Label("Question", gate.gameObject);
			gate.answerText = Label("Answer", gate.gameObject);
			gate.digitsSound = new AudioClip();

			var settings = Popup<SettingsPopup>("SettingsPopup", store);
			settings.parentsGatePopup = gate;
			settings.clickSound = new AudioClip();
			settings.musicSlider = Child("MusicSlider", settings.gameObject).AddComponent<Slider>();
			settings.sfxSlider = Child("SfxSlider", settings.gameObject).AddComponent<Slider>();
			settings.deviceIdText = Label("DeviceId", settings.gameObject);
			settings.congratsText = Label("Congrats", settings.gameObject);
			// The listeners throw away the new slider value and call the popup's handlers, which
			// take no argument.
			settings.musicSlider.onValueChanged.AddListener(value => settings.MusicVolumeChange());
			settings.sfxSlider.onValueChanged.AddListener(value => settings.SoundFXVolumeChange());
			ButtonOn("RestoreButton", settings.gameObject, settings.RestorePurchases);

			var connectionError = Popup<ConnectionErrorPopup>("ConnectionErrorPopup", store);
			Label("Message", connectionError.gameObject, "No connection");
			var exit = Popup<ExitPopup>("ExitPopup", store);

			var languages = Popup<LanguagesPoup>("LanguagesPoup", store);
			languages.buttons = new[] { LanguageButton(languages.gameObject, "en", "English"), LanguageButton(languages.gameObject, "ru", "Russian") };
			languages.activeSprites = new[] { new Sprite(), new Sprite() };
			languages.passiveSprites = new[] { new Sprite(), new Sprite() };
			languages.languageText = Label("Language", languages.gameObject);
			languages.flagImage = Child("Flag", languages.gameObject).AddComponent<Image>();

			var alert = Popup<AlertPopup>("AlertPopup", store);
			alert.titleText = Label("Title", alert.gameObject);
			alert.messageText = Label("Message", alert.gameObject);
			alert.buttonText = Label("Button", alert.gameObject);
			// The alert fades through the same CanvasGroup that Popup wired as fadeScreen.
			alert.canvasGroup = alert.fadeScreen;
			alert.window = alert.content.gameObject.AddComponent<RectTransform>();
			alert.content = alert.window; // the RectTransform replaced the Transform wired above

			var ratePopup = Popup<RatePopup>("RatePopup", store);
			// The order Like, Rate, Contact matters because the buttons below reach the views by
			// index 0, 1 and 2. Each closeEvent comes from the view's name; for example, "Contact"
			// gives "rate_close_contact".
			ratePopup.views = new RateView[3];
			string[] views = { "Like", "Rate", "Contact" };
			for (int i = 0; i < views.Length; i++) {
				ratePopup.views[i] = Child("RateView" + views[i], ratePopup.gameObject, false).AddComponent<RateView>();
				ratePopup.views[i].closeEvent = "rate_close_" + views[i].ToLower();
			}
			var rateViews = ratePopup.views;
			// Yes records a like and moves to the Rate view. No records a dislike and moves to the
			// Contact view.
			ButtonOn("YesButton", rateViews[0].gameObject, () => { ratePopup.LikeApp(true); ratePopup.SwitchView(rateViews[1]); });
			ButtonOn("NoButton", rateViews[0].gameObject, () => { ratePopup.LikeApp(false); ratePopup.SwitchView(rateViews[2]); });
			ButtonOn("RateStoreButton", rateViews[1].gameObject, ratePopup.Rate);
			ButtonOn("ContactButton", rateViews[2].gameObject, ratePopup.ContactUs);

			var userId = Element<UIUserID>("UIUserID");
			userId.text = Label("UserId", userId.gameObject);
			var priceText = Element<UIPriceText>("PriceText");
			priceText.text = Label("Price", priceText.gameObject);
			// This single button object is shared by RateManager and UIController, and its clicks
			// go to RateManager.OnRateBtnPress.
			var rateButton = Element<BaseUnityUIElement>("RateButton");
			rateButton.gameObject.AddComponent<Button>();
			// The overlay root is skipped by the activation loop and handed to the store as
			// overlaySingleBookUI.
			var overlay = Root("OverlaySingleBookUI");
			ButtonOn("SettingsButton", overlay, () => settings.Show());
			ButtonOn("LanguagesButton", overlay, () => languages.Show());

			var rateManager = Root("RateManager").AddComponent<RateManager>();
			// SetField fills the private serialized field the way a scene loader would.
			UnityHost.SetField(rateManager, "_userPreferences", userPreferences);
			rateManager.rateBtn = rateButton;
			rateManager.ratePopup = ratePopup;
			rateButton.GetComponent<Button>().onClick.AddListener(rateManager.OnRateBtnPress);

			var ui = Root("UIController").AddComponent<UIController>();
			ui.uiUserID = userId;
			ui.parentalGatePopup = gate;
			ui.priceText = priceText;
			ui.rateBtn = rateButton;
			ui.loadingScreenDino = loadingScreen;

			var scenesManager = Root("ScenesManager").AddComponent<ScenesManager>();
			scenesManager.player = player;
			scenesManager.loadingScreenDino = loadingScreen;

			Root("BookEditorAPIHandler").AddComponent<BookEditorAPIHandler>();
			Root("PlatformDependentMainMenu").AddComponent<PlatformDependentMainMenu>().player = player;
			Root("FontManager").AddComponent<FontManager>().font = new Font();
			// Only the store canvas rect is adjusted for the safe area.
			Root("UISafeAreaResizer").AddComponent<UISafeAreaResizer>().panels = new[] { storeRect };

			var label = Label("LocalizeLabelFont", exit.gameObject).gameObject.AddComponent<LocalizeLabelFont>();
			label.text = label.GetComponent<Text>();
			label.defaultFont = new Font();
			// The label starts at size 30 with its default font. The "ru" entry carries its own
			// font and size 26.
			label.defaultSize = 30;
			label.langTexts = new[] { new LocalizeLabelFont.LangText { code = "ru", font = new Font(), size = 26 } };
			var textImage = Child("LocalizeTextImage", exit.gameObject).AddComponent<LocalizeTextImage>();
			textImage.langTextImages = new[] {
				new LocalizeTextImage.LangTextImage { code = "en", textObject = Child("TextImage_en", textImage.gameObject) },
				new LocalizeTextImage.LangTextImage { code = "ru", textObject = Child("TextImage_ru", textImage.gameObject) } };
			var buttonImage = Child("LocalizeButtonImage", exit.gameObject).AddComponent<LocalizeButtonImage>();
			buttonImage.button = buttonImage.gameObject.AddComponent<Button>();
			buttonImage.btnDefaultImage = buttonImage.gameObject.AddComponent<Image>();
			buttonImage.langImages = new[] {
				new LocalizeButtonImage.LangButtonImage { code = "en", defaultSprite = new Sprite(), pressedSprite = new Sprite() },
				new LocalizeButtonImage.LangButtonImage { code = "ru", defaultSprite = new Sprite(), pressedSprite = new Sprite() } };

			preferences.bookStore = store;
			assetsManager.timeServiceUrl = backendUrl;
			billing.bookStore = store;
			UnityHost.SetField(billing, "nonConsumableInAppId", InAppId);

			store.player = player;
			store.assetsManager = assetsManager;
			store.preferences = preferences;
			store.billing = billing;
			store.accountManager = accountManager;
			store.loadingScreen = loadingScreen;
			store.processingScreen = processingScreen;
			store.backgroundMusic = music;
			store.storeCanvas = storeCanvas;
			store.settingsPopup = settings;
			store.parentsGatePopup = gate;
			store.connectionErrorPopup = connectionError;
			store.exitPopup = exit;
			store.languagesPopup = languages;
			store.alertPopup = alert;
			// The in-app is described as non-consumable, with one product id per store. The
			// googleplay id is InAppId itself.
			store.InApp = new InAppPurchase(InAppId, new Hashtable {
				{ "type", "non-consumable" },
				{ "platforms", new Hashtable { { "appstore", "com.example.single.book" }, { "googleplay", InAppId } } } });
			store.bookId = "single";
			store.overlaySingleBookUI = overlay;
			store.overlayUserId = userId;
			store.developerMode = true;
			store.developerUrl = backendUrl;
			UnityHost.SetField(store, "_userPreferences", userPreferences);
			// The Android entry carries both a bundle id and a scheme, while the iPhone entry has
			// only a scheme. otherAppSchemes is an empty array, not null.
			store.storeSchemes = new[] {
				new SingleStore.StoreSchemeDetections { platform = RuntimePlatform.Android, bundleID = "com.example.storybooks", schemeURL = "examplestorybooks://" },
				new SingleStore.StoreSchemeDetections { platform = RuntimePlatform.IPhonePlayer, schemeURL = "examplestorybooks://" } };
			store.otherAppSchemes = new SingleStore.StoreSchemeDetections[0];

			// Created inactive, then woken in an order that gives each Awake what it needs:
			// SingleStore first, as UserPreferences and AssetsManager read SingleStore.instance.
			foreach (var go in roots)
				if (go != overlay && go.GetComponent<BasePopup>() == null && go.GetComponent<BaseUnityUIElement>() == null
					&& go.GetComponent<LoadingScreen>() == null)
					go.SetActive(true);
			// userId was skipped by the activation loop as a BaseUnityUIElement. Once parented
			// under the inactive overlay, it stays inactive in the hierarchy until the overlay is
			// activated.
			userId.transform.SetParent(overlay.transform);
			userId.gameObject.SetActive(true);
		}

		static LanguagesPoup.Button LanguageButton(GameObject parent, string code, string name)
		{
			// UserPreferences.instance is read at click time, not at build time, so the button
			// works no matter when UserPreferences wakes. The click stores the language name, such
			// as "English", while the button itself keeps the code, "en".
			var button = ButtonOn("Button_" + code, parent, () => UserPreferences.instance.Language = name);
			var go = button.gameObject;
			button.image = go.AddComponent<Image>();
			return new LanguagesPoup.Button { language = code, button = button, text = Label("Text", go, code), activeBorder = Child("Border", go), flag = new Sprite() };
		}
	}
}
