/*
 * Tests the account, stored preferences and store UI pieces. Each piece is built on new
 * GameObjects with its fields wired by hand and activated last. Add can create an object inactive,
 * so a component's Awake and OnEnable wait until its fields are set. Done turns a callback-style
 * account request into a blocking call that returns the callback's answer within five seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BookStore.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Book = BookStore.Structure.Book;

namespace Tests
{
	/// <summary>The account at start, stored preferences, the store's tiles and widgets, and the player switch.</summary>
	public class StoreTests : AppTest
	{
		/// <summary>A component on a new object under parent (or a root), created inactive when asked.</summary>
		static T Add<T>(string name, GameObject parent = null, bool active = true) where T : Component
		{
			var go = new GameObject(name);
			// Deactivated before AddComponent, so with active false the component's Awake and
			// OnEnable wait until the test activates it.
			go.SetActive(active);
			if (parent != null)
				go.transform.SetParent(parent.transform);
			return go.AddComponent<T>();
		}

		static bool Done(Action<Action<bool>> request)
		{
			// Stays null until the callback answers; the assertion fails with "no answer" after
			// five seconds.
			bool? result = null;
			request(ok => result = ok);
			Assert.True(Until(() => result != null, 5f), "no answer");
			return result.Value;
		}

		[Fact]
		public void AccountRegistersSyncsEventsAndKeepsPreferences()
		{
			StartApp();
			Assert.True(Until(() => Store.overlaySingleBookUI.activeSelf, 5f));
			Assert.NotEqual("", User.UserID);
			// Once the account syncs, install is reported and both it and session are gone from
			// the queue.
			Assert.Contains("app/install", Reported());
			Assert.DoesNotContain("app/install", EventNames());
			Assert.DoesNotContain("session", EventNames());

			// Saving the bonus and deleting the local key shows that GetAllData brings it back
			// from the account.
			Store.ReceivedBookBonus = "single";
			Assert.True(Done(Store.SaveBonusState));
			User.prefs.DeleteKey("receivedBookBonuses");
			Assert.True(Done(Store.accountManager.GetAllData));
			Assert.Equal("single", Store.ReceivedBookBonus);

			User.UserID = "unknown";
			// An unknown user ID makes GetAllData answer false.
			Assert.False(Done(Store.accountManager.GetAllData));
		}

		[Fact]
		public void PreferencesComeBackAfterRestartAsTheirTypes()
		{
			StartApp();
			Assert.True(Until(() => User.UserID != "", 5f));
			string userId = User.UserID;
			// Values of several types are stored before the restart so each can be checked to come
			// back as its type; ratio must still be a float.
			var date = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
			Store.preferences.Coins = 42;
			Store.preferences.MusicVolume = 0.25f;
			User.prefs.Set("ratio", 0.5f);
			User.prefs.Set("flag", true);
			User.prefs.Set("name", "Anna");
			User.prefs.Set("date", date);
			User.prefs.Set("pages", new List<int> { 3, 1, 2 });
			User.prefs.Set("table", new Hashtable { { "inner", new Hashtable { { "n", 5 } } }, { "list", new ArrayList { "a", 2.5 } } });
			Restart();

			Assert.Equal(42, Store.preferences.Coins);
			Assert.Equal(0.25f, Store.preferences.MusicVolume);
			Assert.IsType<float>(User.prefs.GetData()["ratio"]);
			Assert.True(User.prefs.Get<bool>("flag"));
			Assert.Equal("Anna", User.prefs.Get<string>("name"));
			Assert.Equal(date, User.prefs.Get<DateTime>("date"));
			Assert.Equal(new List<int> { 3, 1, 2 }, User.prefs.Get<List<int>>("pages"));
			var table = User.prefs.Get<Hashtable>("table");
			Assert.Equal(5, ((Hashtable)table["inner"])["n"]);
			Assert.Equal(new ArrayList { "a", 2.5 }, table["list"]);
			Assert.Equal(userId, User.UserID);
		}

		[Fact]
		public void BookTileShowsCoverAndLabelsOpensAndDeletes()
		{
			StartApp();
			var book = Store.data.languages["en"].booksCache["second"];
			// IsNew with an older downloaded version: the label reads NEW first and UPDATED once a
			// click clears IsNew.
			book.IsNew = true;
			book.DownloadedVersion = book.version - 1;
			// Built inactive so every field is set before the tile starts loading its cover.
			var tile = Add<BookStore.UI.Book>("BookTile", null, false);
			tile.coverImage = Add<RawImage>("Cover", tile.gameObject);
			tile.titleText = Add<Text>("Title", tile.gameObject);
			tile.downloadProgressBar = new GameObject("Progress");
			tile.downloadProgress = tile.downloadProgressBar.AddComponent<RectTransform>();
			tile.labelBar = Add<Image>("Label", tile.gameObject);
			tile.labelText = Add<Text>("LabelText", tile.gameObject);
			tile.downloadGo = new GameObject("Download");
			tile.downloadGo.SetActive(false);
			tile.bookStore = Store;
			tile.bookData = book;
			tile.gameObject.SetActive(true);

			Assert.True(Until(() => tile.coverImage.texture != null, 5f));
			// The texture's raw data must equal the cover file's bytes; the title stays hidden
			// while a cover shows.
			Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "content", "covers", "second.jpg")), ((Texture2D)tile.coverImage.texture).GetRawTextureData());
			Assert.False(tile.titleText.gameObject.activeSelf);
			Assert.Equal("NEW", tile.labelText.text);
			tile.coverImage.GetComponent<Cover>().OnPointerClick(null);
			Assert.False(book.IsNew);
			Assert.Equal("UPDATED", tile.labelText.text);
			Assert.Contains("book/click", EventNames());

			// Bought and downloaded at the current version, then deleted from the tile.
			book.IsPurchased = true;
			book.DownloadedVersion = book.version;
			string path = Store.assetsManager.GetBookPath(book);
			Directory.CreateDirectory(path);
			tile.DeleteBook();
			Assert.False(Directory.Exists(path));
			Assert.True(tile.downloadGo.activeSelf);
			Assert.False(tile.labelBar.gameObject.activeSelf);
		}

		[Fact]
		public void CoinsRollAndSearchTurnsTextUpperCase()
		{
			StartApp();
			var coins = Add<Coins>("Coins", null, false);
			coins.bookStore = Store;
			coins.coinsText = Add<Text>("CoinsText", coins.gameObject);
			coins.gameObject.SetActive(true);
			// One frame runs before coins change; 0.02 s later the text shows 60 on its way to
			// 600.
			UnityHost.Step();
			Store.preferences.Coins = 600;
			UnityHost.Step(0.02f);
			Assert.Equal(coins.coinImageText + "60", coins.coinsText.text);
			Assert.True(Until(() => coins.coinsText.text == coins.coinImageText + "600", 3f));

			var search = Add<Search>("Search", null, false);
			search.searchField = Add<InputField>("Field", search.gameObject);
			search.activeImage = Add<Image>("Active", search.gameObject);
			search.passiveImage = Add<Image>("Passive", search.gameObject);
			search.gameObject.SetActive(true);
			Assert.False(search.activeImage.gameObject.activeSelf);
			// The field is marked focused so the typed text is uppercased; once focus is lost, the
			// active image shows and the passive one hides.
			search.searchField.isFocused = true;
			search.searchField.text = "tale";
			search.OnValueChanged();
			Assert.Equal("TALE", search.searchField.text);
			UnityHost.Step();
			search.searchField.isFocused = false;
			UnityHost.Step();
			Assert.True(search.activeImage.gameObject.activeSelf);
			Assert.False(search.passiveImage.gameObject.activeSelf);
		}

		static Present NewPresent()
		{
			// Activated only after the cover, label and canvas group are set.
			var present = Add<Present>("Present", null, false);
			present.bookStore = Store;
			present.canvasGroup = present.gameObject.AddComponent<CanvasGroup>();
			present.cover = Add<AnimatedRawImage>("Cover", present.gameObject);
			present.label = Add<CanvasGroup>("Label", present.gameObject);
			present.labelText = present.label.gameObject.AddComponent<Text>();
			present.gameObject.SetActive(true);
			return present;
		}

		[Fact]
		public void PresentGivesCoinsOnceADayByTheTimeServiceClock()
		{
			StartApp();
			double now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			// Two days by the device clock, none by the time service's.
			Prefs.Set("present-datetime", DateTime.Now.AddDays(-2));
			Prefs.Set("present-timestamp", now);
			var present = NewPresent();
			Run(1f);
			Assert.False(present.gameObject.activeSelf);

			// With the service timestamp two days back, the present shows; a tap gives 25 to 250
			// coins, shows that amount and hides.
			Prefs.Set("present-timestamp", now - 2 * 86400);
			present = NewPresent();
			Assert.True(Until(() => present.gameObject.activeSelf, 5f));
			present.OnTap();
			int coins = Store.preferences.Coins;
			Assert.InRange(coins, 25, 250);
			Assert.Equal(present.coinImageText + coins, present.labelText.text);
			Assert.True(Until(() => !present.gameObject.activeSelf, 3f));

			// Reactivated on the same day, it hides again and a tap adds no coins.
			present.gameObject.SetActive(true);
			Run(1f);
			Assert.False(present.gameObject.activeSelf);
			present.OnTap();
			Assert.Equal(coins, Store.preferences.Coins);
		}

		[Fact]
		public void SwitchBackToStoreAndToPlayer()
		{
			StartApp();
			// Switching back clears the player's scene, shows the store canvas and plays the
			// music.
			Store.SwitchBackToStore();
			Assert.True(Until(() => Store.storeCanvas.gameObject.activeSelf && !Store.loadingScreen.gameObject.activeSelf, 5f));
			Assert.Null(Store.player.GetCurrentScene());
			var music = Store.backgroundMusic.GetComponent<AudioSource>();
			Assert.True(music.isPlaying);

			var book = Store.data.languages["en"].booksCache["second"];
			string path = Store.assetsManager.GetBookPath(book);
			Directory.CreateDirectory(path);
			// A minimal book.json gives the book one scene; after SwitchToPlayer and an immediate
			// SwitchBackToStore, the player still ends on forest_menu with this book current.
			File.WriteAllText(path + "/book.json", "{\"title\":\"Forest Friends\",\"scenes\":[{\"name\":\"forest_menu\",\"page\":-1}]}");
			Store.SwitchToPlayer(book);
			Store.SwitchBackToStore();
			Assert.True(Until(() => Store.player.GetCurrentScene() != null && !Store.loadingScreen.gameObject.activeSelf, 5f));
			Assert.Equal("forest_menu", Store.player.GetCurrentScene().data["name"]);
			Assert.Same(book, Store.currentBook);
			Assert.False(Store.storeCanvas.gameObject.activeSelf);
			Assert.True(Until(() => !music.isPlaying, 2f));

			// A Show during the fade-out fades the loading screen back in and keeps input off.
			Store.loadingScreen.Show();
			Store.loadingScreen.Hide();
			Run(0.1f);
			// Showing again 0.1 s into the fade-out leaves the screen active after 0.5 s with no
			// current event system.
			Store.loadingScreen.Show();
			Run(0.5f);
			Assert.True(Store.loadingScreen.gameObject.activeSelf);
			Assert.Null(UnityEngine.EventSystems.EventSystem.current);
		}
	}
}
