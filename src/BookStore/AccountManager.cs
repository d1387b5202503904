using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BookStore.Single;
using UnityEngine;

namespace BookStore
{
	/// <summary>
	/// Client of the account backend at SingleStore.instance.Url: every request is a JSON POST
	/// sent through WWW in a coroutine, and every answer a JSON object.
	/// </summary>
	public class AccountManager : MonoBehaviour
	{
		public static AccountManager instance;

		void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// Registers this device, stores the user id and server time, then sends the queued events
		/// and drops those the backend confirms. Calls back false when any request fails.
		/// </summary>
		public void Initialize(Action<bool> onComplete)
		{
			StartCoroutine(InitializeCoroutine(onComplete));
		}

		IEnumerator InitializeCoroutine(Action<bool> onComplete)
		{
			var www = Post("/api/register", new Hashtable().AddValue("device_id", UserPreferences.instance.GetDeviceID()));
			yield return www;
			Hashtable answer = Answer(www);
			string userId = answer != null ? answer.Get<string>("user_id") : null;
			if (string.IsNullOrEmpty(userId)) {
				Done(onComplete, false);
				yield break;
			}

			UserPreferences.instance.UserID = userId;
			UserPreferences.instance.serverSyncTime = answer.GetInt("server_time");

			Hashtable events = UserPreferences.instance.GetSyncEvents();
			if (events.Count > 0) {
				www = Post("/api/events", UserBody().AddValue("events", events));
				yield return www;
				answer = Answer(www);
				var synced = answer != null ? answer.Get<ArrayList>("synced") : null;
				if (synced == null) {
					Done(onComplete, false);
					yield break;
				}

				var syncedKeys = new Hashtable();
				foreach (object key in synced) {
					syncedKeys[key.ToString()] = true;
				}
				UserPreferences.instance.RemoveSyncedEvents(syncedKeys);
			}

			Done(onComplete, true);
		}

		/// <summary>
		/// Fetches the account: purchased in-apps go to the store's data, preferences into
		/// UserPreferences.prefs and the book list to Data.UpdateBooksData.
		/// </summary>
		public void GetAllData(Action<bool> onComplete)
		{
			StartCoroutine(GetAllDataCoroutine(onComplete));
		}

		IEnumerator GetAllDataCoroutine(Action<bool> onComplete)
		{
			var www = Post("/api/data", UserBody());
			yield return www;
			Hashtable answer = Answer(www);
			if (answer == null) {
				Done(onComplete, false);
				yield break;
			}

			var data = SingleStore.instance.data;

			var purchases = answer.Get<ArrayList>("purchases");
			if (purchases != null && data != null && data.inApps != null) {
				foreach (object id in purchases) {
					data.SetIsPurchased(id.ToString(), true);
				}
			}

			var preferences = answer.Get<Hashtable>("preferences");
			if (preferences != null) {
				foreach (DictionaryEntry entry in preferences) {
					UserPreferences.instance.prefs.Set(entry.Key.ToString(), entry.Value);
				}
				UserPreferences.instance.Save();
			}

			var books = answer.Get<ArrayList>("books");
			if (books != null && data != null) {
				data.UpdateBooksData(books);
			}

			Done(onComplete, true);
		}

		public void SetPreferences(Hashtable preferences, Action<bool> onComplete)
		{
			StartCoroutine(SimpleRequest("/api/preferences", UserBody().AddValue("preferences", preferences), onComplete));
		}

		public void SetFavorite(string bookKey, bool favorite, Action<bool> onComplete)
		{
			StartCoroutine(SimpleRequest("/api/favorite", UserBody().AddValue("book", bookKey).AddValue("favorite", favorite), onComplete));
		}

		IEnumerator SimpleRequest(string path, Hashtable body, Action<bool> onComplete)
		{
			var www = Post(path, body);
			yield return www;
			Hashtable answer = Answer(www);
			Done(onComplete, answer != null && answer.Get<bool>("ok"));
		}

		/// <summary>
		/// Sends a store receipt; calls back (accepted, checked, receipt id), where checked is false
		/// when no answer could be had.
		/// </summary>
		public void CheckReceipt(string payload, string productId, string currency, decimal price, Action<bool, bool, int> onComplete, bool isPurchase)
		{
			StartCoroutine(CheckReceiptCoroutine(payload, productId, currency, price, onComplete, isPurchase));
		}

		IEnumerator CheckReceiptCoroutine(string payload, string productId, string currency, decimal price, Action<bool, bool, int> onComplete, bool isPurchase)
		{
			var body = UserBody().AddValues(
				"payload", payload,
				"product_id", productId,
				"currency", currency,
				"price", (double)price,
				"is_purchase", isPurchase
			);
			var www = Post("/api/receipt", body);
			yield return www;
			Hashtable answer = Answer(www);

			if (onComplete != null) {
				if (answer == null) {
					onComplete(false, false, 0);
				} else {
					onComplete(answer.Get<bool>("accepted"), answer.Get<bool>("checked", true), answer.GetInt("receipt_id"));
				}
			}
		}

		Hashtable UserBody()
		{
			return new Hashtable().AddValue("user_id", UserPreferences.instance.UserID);
		}

		WWW Post(string path, Hashtable body)
		{
			var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
			return new WWW(SingleStore.instance.Url + path, Encoding.UTF8.GetBytes(JSON.JsonEncode(body)), headers);
		}

		/// <summary>
		/// The decoded answer, or null when the request failed or the answer is not a JSON object.
		/// </summary>
		Hashtable Answer(WWW www)
		{
			if (!string.IsNullOrEmpty(www.error)) {
				NDebug.Log("Account request failed:", www.error);
				return null;
			}
			return JSON.JsonDecode(www.text) as Hashtable;
		}

		void Done(Action<bool> onComplete, bool success)
		{
			if (onComplete != null) {
				onComplete(success);
			}
		}
	}
}
