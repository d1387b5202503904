// Stand-in for the book engine (namespace BookPlayer: Player, Scene, Project, PlayerStoreBinding,
// Popups.PurchasePopup). It draws nothing: it reads the book's scene list from <path>/book.json
// ({"title", "scenes": [{"name", "page", "paid"}]}; page -1 is the main menu, 0 the list page),
// switches scenes on a later frame, and has one method per thing a reader can press in a book
// (called by the host with SendMessage); each calls its store binding and prints what came back
// on a line starting with "BookPlayer: ".
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BookPlayer
{
	public class Scene
	{
		/// <summary>The scene's entry from book.json: "name", "page" (double), "paid".</summary>
		public Hashtable data;
		/// <summary>The popup shown as this scene, if it is one (a Popups.PurchasePopup).</summary>
		public object popup;
	}

	public class Project
	{
		public Scene mainMenuScene;
	}

	public class PlayerStoreBinding
	{
		public enum PurchaseType { Book, InApp }

		public Action<PurchaseType, Action> onPurchaseBook;
		public Action<string> onOpenUrl;
		public Func<bool> isRated;
		public Action<string, Action> onOpenSocialPage;
		public Action<string, Action> onRate;
		public Func<bool> isBookPurchased;
		public Func<string> currentBookPrice;
		public Func<string, bool> isPurchased;
		public Action<string, Action<bool>> onPurchase;
		public Action<Action<bool>> onRestorePurchases;
	}

	public class Player : MonoBehaviour
	{
		public PlayerStoreBinding playerStoreBinding = new PlayerStoreBinding();
		public string locale;
		public string projectId;
		public bool loading;
		public Project project = new Project();
		public Action onStartSceneChange;
		public Action onDoneSceneChange;

		private List<Scene> scenes = new List<Scene>();
		private Scene currentScene;
		private Scene currentPopup;

		/// <summary>Reads path/book.json now; on a later frame shows the main menu scene, then calls onComplete.</summary>
		public void Load(string projectId, string path, Action onComplete)
		{
			this.projectId = projectId;
			loading = true;
			var book = (Hashtable)JSON.JsonDecode(File.ReadAllText(path + "/book.json"));
			scenes.Clear();
			foreach (Hashtable data in (ArrayList)book["scenes"])
				scenes.Add(new Scene { data = data });
			Print("loaded \"" + book["title"] + "\" (" + scenes.Count + " scenes, locale " + locale + ")");
			StartCoroutine(LoadCoroutine(onComplete));
		}

		IEnumerator LoadCoroutine(Action onComplete)
		{
			yield return null;
			project.mainMenuScene = FindPage(-1);
			SwitchToScene(project.mainMenuScene, onComplete, false);
		}

		/// <summary>Clears the book on a later frame, then calls onComplete.</summary>
		public void Unload(Action onComplete)
		{
			loading = true;
			StartCoroutine(UnloadCoroutine(onComplete));
		}

		IEnumerator UnloadCoroutine(Action onComplete)
		{
			yield return null;
			scenes.Clear();
			currentScene = null;
			currentPopup = null;
			project.mainMenuScene = null;
			loading = false;
			Print("unloaded");
			if (onComplete != null)
				onComplete();
		}

		/// <summary>The current scene's page (-1 main menu, 0 list); -1 when no scene is shown.</summary>
		public int GetCurrentPageIndex()
		{
			return currentScene == null ? -1 : Convert.ToInt32(currentScene.data["page"]);
		}

		public Scene GetCurrentScene()
		{
			return currentScene;
		}

		/// <summary>Raises onStartSceneChange now; on a later frame shows the scene (closing any popup), raises onDoneSceneChange and calls onComplete.</summary>
		public void SwitchToScene(Scene scene, Action onComplete, bool withTransition)
		{
			if (onStartSceneChange != null)
				onStartSceneChange();
			loading = true;
			StartCoroutine(SwitchCoroutine(scene, onComplete));
		}

		IEnumerator SwitchCoroutine(Scene scene, Action onComplete)
		{
			yield return null;
			currentScene = scene;
			currentPopup = null;
			loading = false;
			Print("scene " + scene.data["name"] + " (page " + GetCurrentPageIndex() + ")");
			if (onDoneSceneChange != null)
				onDoneSceneChange();
			if (onComplete != null)
				onComplete();
		}

		public Scene GetCurrentPopup()
		{
			return currentPopup;
		}

		public void HidePopup()
		{
			HidePopup(null);
		}

		public void HidePopup(Action onComplete)
		{
			if (currentPopup != null)
				Print("popup " + currentPopup.data["name"] + " hidden");
			currentPopup = null;
			if (onComplete != null)
				onComplete();
		}

		Scene FindPage(int page)
		{
			return scenes.Find(s => Convert.ToInt32(s.data["page"]) == page);
		}

		bool IsBookPurchased()
		{
			return playerStoreBinding.isBookPurchased != null && playerStoreBinding.isBookPurchased();
		}

		static void Print(string line)
		{
			Console.WriteLine("BookPlayer: " + line);
		}

		static bool Bound(Delegate binding, string name)
		{
			if (binding == null)
				Print(name + " is not bound");
			return binding != null;
		}

		#region Host methods (the reader's presses, sent with SendMessage)

		/// <summary>A page marked "paid" opens the purchase popup while the book is not purchased.</summary>
		public void GoToPage(int page)
		{
			Scene scene = FindPage(page);
			if (scene == null) {
				Print("no page " + page);
			} else if (Convert.ToBoolean(scene.data["paid"]) && !IsBookPurchased()) {
				Print("page " + page + " needs the book purchased");
				OpenPurchasePopup();
			} else {
				SwitchToScene(scene, null, true);
			}
		}

		public void OpenPurchasePopup()
		{
			var popup = new Popups.PurchasePopup();
			if (playerStoreBinding.currentBookPrice != null)
				popup.price = playerStoreBinding.currentBookPrice();
			currentPopup = new Scene { data = new Hashtable { { "name", "purchase_popup" } }, popup = popup };
			Print("purchase popup opened, price=" + popup.price);
		}

		public void BuyBook()
		{
			if (!Bound(playerStoreBinding.onPurchaseBook, "onPurchaseBook"))
				return;
			playerStoreBinding.onPurchaseBook(PlayerStoreBinding.PurchaseType.Book, () => {
				bool purchased = IsBookPurchased();
				Print("purchase finished, purchased=" + purchased.ToString().ToLowerInvariant());
				if (purchased && currentPopup != null && currentPopup.popup is Popups.PurchasePopup)
					HidePopup();
			});
		}

		public void BuyInApp(string id)
		{
			if (Bound(playerStoreBinding.onPurchase, "onPurchase"))
				playerStoreBinding.onPurchase(id, ok => Print("in-app " + id + " purchase finished, ok=" + ok.ToString().ToLowerInvariant()));
		}

		public void Restore()
		{
			if (Bound(playerStoreBinding.onRestorePurchases, "onRestorePurchases"))
				playerStoreBinding.onRestorePurchases(ok => Print("restore finished, ok=" + ok.ToString().ToLowerInvariant()));
		}

		public void OpenLink(string url)
		{
			if (!Bound(playerStoreBinding.onOpenUrl, "onOpenUrl"))
				return;
			playerStoreBinding.onOpenUrl(url);
			Print("link " + url + " handed to the store");
		}

		public void OpenSocialPage(string url)
		{
			if (Bound(playerStoreBinding.onOpenSocialPage, "onOpenSocialPage"))
				playerStoreBinding.onOpenSocialPage(url, () => Print("social page " + url + " done"));
		}

		public void Rate(string url)
		{
			if (Bound(playerStoreBinding.onRate, "onRate"))
				playerStoreBinding.onRate(url, () => Print("rate finished, rated=" + (playerStoreBinding.isRated != null && playerStoreBinding.isRated()).ToString().ToLowerInvariant()));
		}

		#endregion
	}
}

namespace BookPlayer.Popups
{
	public class PurchasePopup
	{
		/// <summary>The price the store binding gave when the popup opened (null when unbound).</summary>
		public string price;
	}
}
