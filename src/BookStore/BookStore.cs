/*
 * Boots the book store scene and switches between the store canvas and the book player. Awake sets
 * display options, picks the image suffix and starts asset loading, keeping the loading screen up
 * until data arrives. SwitchToPlayer and SwitchBackToStore wrap player load and unload in the
 * loading screen, and the loading flag stops a second switch while one is running. Preferences are
 * saved when the app pauses or quits.
 */
using System;
using UnityEngine;
using UnityEngine.Video;
using BookStore;
using BookStore.Misc;
using BookStore.Single;
using BookStore.Structure;

namespace BookStore
{
	public class BookStore : MonoBehaviour
	{
		public static readonly string STORE_NAME = "61-hy4pRX";

		/// <summary>
		/// Set in Awake.
		/// </summary>
		public static BookStore instance;

		public BookPlayer.Player player;
		public AssetsManager assetsManager;
		public Preferences preferences;
		public Billing billing;
		public LoadingScreenDino loadingScreen;
		public LoadingScreen processingScreen;
		public BackgroundMusic backgroundMusic;
		public Canvas storeCanvas;
		public SettingsPopup settingsPopup;
		public ParentsGatePopup parentsGatePopup;
		public ConnectionErrorPopup connectionErrorPopup;
		public ExitPopup exitPopup;
		public LanguagesPoup languagesPopup;
		public AlertPopup alertPopup;
		
		public bool developerMode;
		public string developerUrl = "http://192.168.110.21:8000";

		[NonSerialized] public Data data;
		/// <summary>
		/// Book open in the player; null while the store is shown.
		/// </summary>
		[NonSerialized] public Book currentBook;

		public string retinaSuffix = String.Empty;

		public string Url {
			get {
				if (developerMode) {
					return developerUrl;
				} else {
					return "https://books-backend.example";
				}
			}
		}

		/// <summary>
		/// True from the start of a switch until the player callback finishes it; any switch
		/// requested in between is ignored.
		/// </summary>
		private bool loading;

		[HideInInspector]
		public BasePopup currentPopup;
		
		void Awake()
		{
			instance = this;

			Application.targetFrameRate = 60;
			Input.multiTouchEnabled = false;

			// Uses "@2x" when the longer screen side is over 1536 px: 2048 gives 1.0, which is
			// over 0.75, while 1334 gives about 0.65.
			if (Mathf.Max(Screen.width, Screen.height)/(double)2048 > .75)
			{
				retinaSuffix = "@2x";
			}

			loadingScreen.gameObject.SetActive(true);
				
			assetsManager.Initialize();

			if(backgroundMusic != null)
				backgroundMusic.Play ();
             
			// If data comes back null, the loading screen is never hidden.
			assetsManager.LoadData(delegate(Data data, bool updated) {
				if (data != null)
				{
					this.data = data;
				    
					// The loading screen stays up for 1.5 seconds after the data arrives.
					Tween.Delay(1.5f, delegate {
						loadingScreen.Hide();
 					}).Start();
				}
            });
		}

		public virtual void SwitchToPlayer(Book bookData)
		{
			if (loading)
				return;

			loading = true;

			if (backgroundMusic != null)
				backgroundMusic.Stop();

			currentBook = bookData;
			// The player's locale follows the current localization language at the moment the book
			// opens.
			player.locale = I2.Loc.LocalizationManager.CurrentLanguageCode;

			var path = assetsManager.GetBookPath(bookData);

			loadingScreen.Show(delegate {
				player.Load(player.projectId, path, delegate {
					// The store canvas is hidden only after the book has loaded.
					storeCanvas.gameObject.SetActive(false);
					loadingScreen.Hide();
					loading = false;
				});
			});
		}

		public virtual void SwitchBackToStore()
		{
			if (loading)
				return;

			loading = true;
			
			// currentBook is cleared before unloading, so IsPurchased returns false from this
			// point on.
			currentBook = null;

			loadingScreen.Show(delegate {

				player.Unload(delegate {

					storeCanvas.gameObject.SetActive(true);
					loadingScreen.Hide ();

					if(backgroundMusic != null)
						backgroundMusic.Play ();

					loading = false;
				});
			});
		}

		public bool IsPurchased() {
			if (currentBook == null) {
				return false;
			}
			return currentBook.IsPurchased;
		}

		/// <summary>
		/// Empty here; being virtual, these can be given behavior in a derived store.
		/// </summary>
		public virtual void PurchaseForCoins(Action onComplete) {
		}

		public virtual void RestorePurchases() {
		}

		void OnApplicationQuit() {
			Prefs.Save(false);
		}
		
		/// <summary>
		/// Saves only on pause, not on resume.
		/// </summary>
		void OnApplicationPause(bool paused)
		{
			if (paused)
			{
				Prefs.Save(false);
			}
		}
	}
}
