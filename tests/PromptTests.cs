/*
 * Drives the rate prompt and the book editor's message handler through the app's own messages,
 * then reads back UI visibility, stored prefs and reported analytics. Each test starts the app and
 * sends editor messages as "method=... key=value" strings. It then checks the rate button and
 * popup, the show_native_*_rate flags and the order of rate_* events. Restart keeps stored prefs
 * and opens a new session, which the first test needs to reach session 2. Waits allow five seconds
 * so hides can finish before visibility is checked.
 */
using System;
using System.Collections;
using System.Linq;
using BookStore;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Rate prompts and the book editor's messages.</summary>
	public class PromptTests : AppTest
	{
		static RateManager Rate { get { return RateManager.instance; } }
		/// <summary>
		/// Visibility is read from activeSelf, so a popup still fading out counts as shown; this is
		/// why each hide below is followed by a Wait.
		/// </summary>
		static bool PopupShown { get { return Rate.ratePopup.gameObject.activeSelf; } }
		static bool ButtonShown { get { return Rate.rateBtn.gameObject.activeSelf; } }
		/// <summary>
		/// Counts rate_show entries among the reported events; the first test expects exactly one
		/// after its prompt, so a second showing in that session would make it 2.
		/// </summary>
		static int RateShows { get { return Reported().Count(e => e == "rate_show"); } }

		/// <summary>
		/// Delivers a message the way the editor does: the method name and its parameters travel as
		/// space-separated key=value pairs in one string.
		/// </summary>
		static void Editor(string message) { Send("BookEditorAPIHandler", "RecieveMessage", message); }

		/// <summary>
		/// Fails the test if the condition is still false after five seconds.
		/// </summary>
		static void Wait(Func<bool> condition) { Assert.True(Until(condition, 5f)); }

		/// <summary>
		/// The first test calls this after its dino entries and only then checks, so the rate check
		/// is seen after the return to page 0.
		/// </summary>
		static void DinoList() { Send("Player", "GoToPage", 0); }

		[Fact]
		public void RatePromptNeedsASecondSessionTwoDinoEntriesAndShowsOncePerSession()
		{
			// Nothing in the first session, whatever the dino entries.
			StartApp();
			// Two free entries would satisfy the entry count, so nothing showing here means the
			// first session is excluded by itself.
			Editor("method=dinoEntered status=free");
			Editor("method=dinoEntered status=free");
			DinoList();
			Assert.False(ButtonShown || PopupShown);

			// Second session: one entry brings the button, the second the first prompt.
			Restart();
			// Restart keeps stored prefs, so the session counter moves from 1 to 2.
			Assert.Equal(2, User.Session);
			Editor("method=dinoEntered status=free");
			DinoList();
			Assert.True(ButtonShown);
			Assert.False(PopupShown);

			// The second entry of session 2 opens the popup on its first view and reports
			// rate_show with times=1.
			Editor("method=dinoEntered status=free");
			DinoList();
			Assert.True(PopupShown);
			Assert.True(Rate.ratePopup.views[0].gameObject.activeSelf);
			Assert.Equal(1, ((Hashtable)Events().Last(e => (string)e["event"] == "rate_show")["params"])["times"]);
			// Get defaults to true, so this passes only if the flag was stored as false when the
			// first prompt showed.
			Assert.False(User.prefs.Get<bool>("show_native_first_rate", true));

			// A buying user could have the second prompt, but not in this session.
			Rate.ratePopup.Hide();
			Wait(() => !PopupShown);
			// dinoPaid makes a buying user, yet RateShows stays 1 and the second flag is
			// untouched: one showing per session.
			Editor("method=dinoPaid");
			DinoList();
			Assert.False(PopupShown);
			Assert.Equal(1, RateShows);
			Assert.True(User.prefs.Get<bool>("show_native_second_rate", true));
		}

		[Fact]
		public void RatePromptFollowsInternetPlatformAndBuying()
		{
			// Session 40 with the first and third prompts used: the buying one and the Android one remain.
			StartApp();
			// Only the second (buying) and fourth (Android) flags remain unset in session 40.
			User.prefs.Set("app-session", 40);
			User.prefs.Set("show_native_first_rate", false);
			User.prefs.Set("show_native_third_rate", false);
			Editor("method=dinoEntered status=free");

			Application.internetReachability = NetworkReachability.NotReachable;
			Editor("method=rateBtnShow");
			Assert.False(ButtonShown || PopupShown);

			// Reachable but not on Android and not buying, only the button shows.
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Editor("method=rateBtnShow");
			Assert.True(ButtonShown);
			Assert.False(PopupShown);

			Application.platform = RuntimePlatform.Android;
			// On Android the fourth prompt shows and its flag is cleared.
			Editor("method=rateBtnShow");
			Assert.True(PopupShown);
			Assert.False(User.prefs.Get<bool>("show_native_fourth_rate", true));

			Restart();
			// With the fourth used, a free user gets no popup; after dinoPaid the buying prompt
			// shows and clears its flag.
			Editor("method=dinoEntered status=free");
			Editor("method=rateBtnShow");
			Assert.False(PopupShown);
			Editor("method=dinoPaid");
			Editor("method=rateBtnShow");
			Assert.True(PopupShown);
			Assert.False(User.prefs.Get<bool>("show_native_second_rate", true));
		}

		[Fact]
		public void RatePopupLikeDislikeRateAndContact()
		{
			StartApp();
			// With show_rate_button set, rateBtnShow shows the button without any session or entry
			// conditions.
			User.prefs.Set("show_rate_button", true);
			Editor("method=rateBtnShow");
			Assert.True(ButtonShown);
			Press("RateButton");
			Assert.True(PopupShown);

			// Yes leads to the rate view; closing there reports that view's close event.
			Press("YesButton");
			Assert.True(User.likeApp);
			Assert.True(Rate.ratePopup.views[1].gameObject.activeSelf);
			UnityHost.PressKey(KeyCode.Escape);
			Wait(() => !PopupShown);

			// Each showing starts on the first view; no leads to the contact view and hides the button.
			Press("RateButton");
			// No clears likeApp and hides the button, and later rateBtnShow messages leave it
			// hidden.
			Press("NoButton");
			Assert.False(User.likeApp);
			Wait(() => !ButtonShown);
			Editor("method=rateBtnShow");
			Assert.False(ButtonShown);
			Press("ContactButton");
			// The expected body is user ID, app name and version with OS info, one per line,
			// percent-escaped before comparing with the last opened URL.
			string body = "User ID: " + User.UserID + "\nApp name: Story Book\nApp version: " + Application.version + " (" + User.OperationSystemInfo + ")\n";
			Assert.Equal("mailto:support@storybooks.example?subject=Story%20Book&body=" + Uri.EscapeDataString(body), UnityHost.openedUrls.Last());
			Wait(() => !PopupShown);

			// With likeApp set by hand and Android as platform, the store button opens the rate
			// link, sets RateUs and isRated, and keeps the button hidden afterwards.
			User.likeApp = true;
			Editor("method=rateBtnShow");
			Application.platform = RuntimePlatform.Android;
			Press("RateButton");
			Press("YesButton");
			Press("RateStoreButton");
			Assert.Equal("https://app.example/s/gi3ta?lang=English", UnityHost.openedUrls.Last());
			Assert.True(Preferences.instance.RateUs);
			Assert.True(User.isRated);
			Wait(() => !ButtonShown && !PopupShown);
			Editor("method=rateBtnShow");
			Assert.False(ButtonShown);
			// Three showings, each followed by its answer and outcome, in this order; filtering on
			// the rate_ prefix drops unrelated events.
			Assert.Equal(new[] { "rate_show", "rate_likeapp", "rate_close_rate", "rate_show", "rate_dontlikeapp", "rate_writeletter", "rate_show", "rate_likeapp", "rate_rateapp" },
				Reported().Where(e => e.StartsWith("rate_")));
		}

		[Fact]
		public void EditorMessagesDoTheirPart()
		{
			StartApp();
			var userId = Store.overlayUserId.gameObject;
			// The user ID must be known first, because the overlay text is compared with it later.
			Assert.True(Until(() => Store.overlaySingleBookUI.activeSelf && User.UserID != ""));

			int queued = Events().Length;
			// The second message has no event key and queues nothing, so the count grows by one;
			// the page parameter is stored as the string "3".
			Editor("method=analytics event=editor/page page=3");
			Editor("method=analytics page=4");
			Assert.Equal(queued + 1, Events().Length);
			var ev = Events().Last();
			Assert.Equal("editor/page", ev["event"]);
			Assert.Equal("3", ((Hashtable)ev["params"])["page"]);
			Assert.Equal("editor/page", Reported().Last());

			// Shown means active and fully faded in: localesTableHide and settingsBtnPressed show
			// the user ID overlay, backBtnPressed and localesTableShow hide it.
			Func<bool> shown = () => userId.activeSelf && Store.overlayUserId.canvasGroup.alpha == 1f;
			Editor("method=localesTableHide");
			Wait(shown);
			Assert.Equal(User.UserID, Store.overlayUserId.text.text);
			Editor("method=backBtnPressed");
			Wait(() => !userId.activeSelf);
			Editor("method=settingsBtnPressed");
			Wait(shown);
			Editor("method=localesTableShow");
			Wait(() => !userId.activeSelf);

			var price = UIController.instance.priceText;
			// The price text shows the catalogue price of the book.
			Editor("method=IAPPopupShow");
			Wait(() => price.gameObject.activeSelf && price.canvasGroup.alpha == 1f);
			Assert.Equal("0.99 USD", Find("Price").GetComponent<UnityEngine.UI.Text>().text);
			Editor("method=IAPPopupHide");
			Wait(() => !price.gameObject.activeSelf);

			User.prefs.Set("show_rate_button", true);
			Editor("method=rateBtnShow");
			Assert.True(ButtonShown);
			Editor("method=rateBtnHide");
			Wait(() => !ButtonShown);

			// Of these three, only status=free counts; the paid entry and dinoPaid then take the
			// count from 1 to 3, and only dinoPaid sets isBuyingUser.
			Editor("method=dinoEntered status=free");
			Editor("method=dinoEntered status=notfree");
			Editor("method=dinoEntered");
			Assert.Equal(1, User.dinoEnterCountInSession);
			Assert.True(User.isStartFromDino);
			Editor("method=dinoEntered status=paid");
			Assert.False(User.isBuyingUser);
			Editor("method=dinoPaid");
			Assert.Equal(3, User.dinoEnterCountInSession);
			Assert.True(User.isBuyingUser);

			// The mail link opens only after the parents' gate is answered.
			Editor("method=contactUsPressed");
			Assert.DoesNotContain(UnityHost.openedUrls, u => u.StartsWith("mailto:"));
			AnswerGate();
			Assert.StartsWith("mailto:support@storybooks.example?subject=Story%20Book", UnityHost.openedUrls.Last());

			// An unknown method is logged as an error that names it.
			Editor("method=noSuchMethod");
			Assert.Contains("Action with this method name 'noSuchMethod' is not defined", UnityHost.errors);
		}
	}
}
