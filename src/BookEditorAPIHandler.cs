/*
 * Receives text commands made of space-separated key=value pairs, takes the pair named method as
 * the action, and routes it to a handler that drives shared UI singletons or user preferences.
 * RecieveMessage parses first and then dispatches on the exact method name. The other pairs become
 * an args dictionary, which only the analytics, dino-entered and locale handlers read. Unknown
 * method names are logged as errors, and so is the empty name left when no method pair was sent.
 */
using System.Collections;
using System.Collections.Generic;

using I2.Loc;

using UnityEngine;

using Debug = NDebug;

public class BookEditorAPIHandler : MonoBehaviour {
	/// <summary>
	/// Example: "method=changeLocale  locale=de" parses to method "changeLocale" and args {locale:
	/// de}, then reaches OnLocaleChanged.
	/// </summary>
	public void RecieveMessage(string message)
	{
		string method;
		Dictionary<string, string> args;
		ParseMessage(message, out method, out args);
		
		Debug.Log(method);
		switch (method) {
			case "analytics":
				AnalyticsSendEvent(args);
				break;
			case "settingsBtnPressed":
				OnSettingsBtnPressed();
				break;
			case "backBtnPressed":
				OnBackBtnPressed();
				break;
			case "dinoEntered":
				OnDinoEntered(args);
				break;
			case "dinoPaid":
				OnDinoPaid();
				break;
			case "contactUsPressed":
				OnContactUsPressed();
				break;
			case "IAPPopupShow":
				OnIAPPopupShow();
				break;
			case "IAPPopupHide":
				OnIAPPopupHide();
				break;
			case "rateBtnHide":
				OnRateBtnHide();
				break;
			case "rateBtnShow":
				OnRateBtnShow();
				break;
			case "changeLocale":
				OnLocaleChanged(args);
				break;
			case "localesTableShow":
				OnLocalesTableShow();
				break;
			case "localesTableHide":
				OnLocalesTableHide();
				break;
			default:
				UnityEngine.Debug.LogError("Action with this method name '" + method + "' is not defined");
				break;
		}
	}

	private void ParseMessage(string message, out string method, out Dictionary<string, string> args)
	{
		args = new Dictionary<string, string>();
		method = string.Empty;

		string pattern = "\\s+";
		string replacement = " ";
		// Runs of whitespace collapse to one space, so splitting on a single space yields no empty
		// chunks; "a=1\t\tb=2" becomes "a=1 b=2". A null message throws here because Trim is
		// called on it.
		string cleanMessage = System.Text.RegularExpressions.Regex.Replace(message.Trim(), pattern, replacement);
	
		string[] splitedChunks = cleanMessage.Split(' ');
		string[] chunks;
		foreach (string chunk in splitedChunks) {
			// A chunk with no '=' (an empty message too) is skipped; a repeated key makes args.Add
			// throw.
			chunks = chunk.Split('=');
			if (chunks.Length < 2)
				continue;
			// Only the text between the first and second '=' is kept, so "k=a=b" stores "a". A
			// later method pair overwrites an earlier one.
			if (chunks[0].Equals("method"))
				method = chunks[1];
			else {
				args.Add(chunks[0], chunks[1]);
			}
		}
	}

	private void AnalyticsSendEvent(Dictionary<string, string> args)
	{
		string eventName = string.Empty;
		Hashtable parameters = new Hashtable();
		// The event key names the event and every other pair becomes one of its parameters; with
		// no event key nothing is sent.
		foreach (string key in args.Keys) {
			if (key.Equals("event")) {
				eventName = args[key];
				continue;
			}
			
			parameters.Add(key, args[key]);
		}

		if (!string.IsNullOrEmpty(eventName))
			BookStore.UserPreferences.instance.SendEvent(eventName, parameters);
	}

	private void OnSettingsBtnPressed()
	{
		// The show runs in the hide's completion callback, so the panel finishes fading out before
		// it appears again.
		UIController.instance.uiUserID.Hide(0.35f, () => {
			UIController.instance.uiUserID.Show(0.9f);
		});
	}

	private void OnBackBtnPressed()
	{
		UIController.instance.uiUserID.Hide(0.35f);
	}

	/// <summary>
	/// Marks the user as buying, on top of the same counting that a free or paid entry does.
	/// </summary>
	private void OnDinoPaid()
	{
		BookStore.UserPreferences.instance.isBuyingUser = true;
		BookStore.UserPreferences.instance.dinoEnterCountInSession += 1;
		BookStore.UserPreferences.instance.isStartFromDino = true;
	}

	/// <summary>
	/// Free and paid entries both count the entry and mark the session as started from the dino.
	/// Notfree changes nothing, and a message with no status is ignored.
	/// </summary>
	private void OnDinoEntered(Dictionary<string, string> args)
	{
		if (!args.ContainsKey("status"))
			return;

		string status = args["status"];
		Debug.Log(status);
		switch(status) {
			case "free":
				BookStore.UserPreferences.instance.dinoEnterCountInSession += 1;
				BookStore.UserPreferences.instance.isStartFromDino = true;
				break;
			case "paid":
				BookStore.UserPreferences.instance.dinoEnterCountInSession += 1;
				BookStore.UserPreferences.instance.isStartFromDino = true;
				break;
			case "notfree":
			break;
			default:
				UnityEngine.Debug.Log(status + " is unknown dino status!");
			break;
		}
	}

	private void OnContactUsPressed()
	{
		// The contact mail opens only after the parental gate is passed.
		UIController.instance.parentalGatePopup.Show(() => {
			Mail.OpenContactUs();
		});
	}

	public void OnIAPPopupShow()
	{
		UIController.instance.priceText.Show(0f);
	}

	public void OnIAPPopupHide()
	{
		UIController.instance.priceText.Hide(0f);
	}

	private void OnRateBtnHide()
	{
		UIController.instance.rateBtn.Hide();
	}

	private void OnRateBtnShow()
	{
		RateManager.instance.ShowRateInAvailable();
	}

	private void OnLocaleChanged(Dictionary<string, string> args)
	{
		// Indexing throws KeyNotFoundException when the message has no locale pair. The loading
		// screen is shown before the language is set, and only when the language actually changes.
		string locale = args["locale"];
		if (locale == BookStore.UserPreferences.instance.Language)
			return;

		UIController.instance.loadingScreenDino.Show();
		BookStore.UserPreferences.instance.Language = locale;
	}

	/// <summary>
	/// The locale table and the user-ID panel alternate: showing the table hides the panel, and
	/// hiding the table shows the panel again.
	/// </summary>
	private void OnLocalesTableShow()
	{
		UIController.instance.uiUserID.Hide(0.3f);
	}

	private void OnLocalesTableHide()
	{
		UIController.instance.uiUserID.Show(0.3f);
	}
}
