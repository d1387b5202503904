/*
 * Starts the app through its entry point with the backend URL and data folder, then follows the
 * scene order from the download scene through the splash (index 1) to the store (index 2). At the
 * end it checks the catalogue languages, the in-app list, the first book scene, that the store
 * canvas is hidden and the book is unpurchased, and the price.
 */
using System.Linq;
using BookStore.Single;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	public class StartTests : AppTest
	{
		[Fact]
		public void StartLoadsScenesCatalogueBillingAndBook()
		{
			Example.Program.Start(backend.Url, dataDir);
			Assert.NotNull(Find("DownloadObb"));
			Assert.True(Until(() => Find("Splash") != null, 2f));
			Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
			Assert.True(Until(() => SingleStore.instance != null, 5f));
			Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
			// The first book scene must be loaded and the loading screen gone before the catalogue
			// checks.
			Assert.True(Until(() => Store.player.GetCurrentScene() != null && !Store.loadingScreen.gameObject.activeSelf, 15f));

			Assert.True(Until(() => Store.data.languages != null, 5f));
			Assert.Equal(new[] { "en", "ru" }, Store.data.languages.Keys.OrderBy(k => k));
			Assert.True(Store.data.inApps.ContainsKey(Example.AppScenes.InAppId));
			Assert.Equal("main_menu", Store.player.GetCurrentScene().data["name"]);
			Assert.False(Store.storeCanvas.gameObject.activeSelf);
			Assert.False(Store.IsBookPurchased());
			Assert.Equal("0.99 USD", Store.CurrentBookPrice());
		}
	}
}
