/*
 * Drives purchase, in-app purchase and restore flows through player messages and the billing API.
 * It checks the parents' gate, connection errors, the processing screen, analytics events and
 * whether the book stays locked. The constructor sends Console output into a StringWriter so
 * Printed can count the lines the book engine writes, and Dispose puts the original writer back
 * before the inherited cleanup. Purchases fail unless the backend is set to accept receipts, so
 * most paths end with the book locked.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using BookPlayer.Popups;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Example.AppScenes;

namespace Tests
{
	public class PurchaseTests : AppTest, IDisposable
	{
		/// <summary>
		/// Kept so Console.Out can be restored on dispose; otherwise later tests would keep writing
		/// into this test's buffer.
		/// </summary>
		readonly TextWriter stdout = Console.Out;
		readonly StringWriter output = new StringWriter();

		public PurchaseTests() { Console.SetOut(output); }

		void IDisposable.Dispose()
		{
			Console.SetOut(stdout);
			// An unqualified call cannot reach this explicit interface implementation, so it runs
			// the Dispose inherited from AppTest.
			Dispose();
		}

		/// <summary>How many times the book engine printed the line.</summary>
		int Printed(string line)
		{
			// Counts whole lines equal to the prefixed text; TrimEnd drops a trailing carriage
			// return, and a line printed twice counts 2.
			return output.ToString().Split('\n').Count(l => l.TrimEnd() == "BookPlayer: " + line);
		}

		/// <summary>Presses the gate's digits without waiting after the last.</summary>
		static void PassGate()
		{
			// The gate must be active and have its question text before digits are sent; each
			// digit goes through PressedNumber.
			Assert.True(Until(() => Store.parentsGatePopup.gameObject.activeSelf && Store.parentsGatePopup.questionText.text.Length > 0, 3f), "the gate did not show");
			foreach (var digit in GateDigits())
				Send("ParentsGatePopup", "PressedNumber", digit);
		}

		/// <summary>The processing screen shows and then hides again.</summary>
		static void ProcessingShownThenHidden()
		{
			// Both waits are needed: checking only for the hidden state would also pass if the
			// screen never appeared.
			Assert.True(Until(() => Store.processingScreen.gameObject.activeSelf, 3f), "the processing screen did not show");
			Assert.True(Until(() => !Store.processingScreen.gameObject.activeSelf, 5f), "the processing screen stayed");
		}

		static void AssertBookLocked()
		{
			Assert.False(Store.IsBookPurchased());
			// A locked book answers page 2 with a PurchasePopup, which is hidden again so the next
			// step starts clean.
			Send("Player", "GoToPage", 2);
			Assert.IsType<PurchasePopup>(Store.player.GetCurrentPopup().popup);
			Store.player.HidePopup();
		}

		[Fact]
		public void BuyBookFromTheBookEndsUnpaidWithOneCallback()
		{
			StartApp();
			Send("Player", "BuyBook");
			Assert.Equal("purchase/start", EventNames().Last());
			// BuyBook reports purchase/start with book=single before the gate opens.
			Assert.Equal("single", ((Hashtable)Events().Last()["params"])["book"]);
			Assert.Contains("purchase/start", Reported());
			// a closed gate: the callback, no purchase
			Assert.True(Until(() => Store.parentsGatePopup.gameObject.activeSelf, 3f));
			// Hiding the gate ends the purchase at once: one unpaid callback, no pending store
			// purchase, no processing screen, no failure event.
			Send("ParentsGatePopup", "Hide");
			Assert.True(Until(() => Printed("purchase finished, purchased=false") == 1, 3f));
			Assert.Null(StandInStore.pendingPurchase);
			Assert.False(Store.processingScreen.gameObject.activeSelf);
			Assert.DoesNotContain("purchase/failed", EventNames());

			Send("Player", "BuyBook");
			AnswerGate();
			Assert.True(Until(() => EventNames().Contains("purchase/failed"), 5f));
			Assert.Contains("purchase/failed", Reported());
			// The extra half second shows that the failed purchase called back just once more,
			// making the total 2.
			Run(0.5f);
			Assert.Equal(2, Printed("purchase finished, purchased=false"));
			AssertBookLocked();
		}

		[Fact]
		public void BuyInAppFromTheBookNeedsConnectionAndGateThenFails()
		{
			StartApp();
			// Without a connection BuyInApp shows the connection error and never opens the gate.
			Application.internetReachability = NetworkReachability.NotReachable;
			Send("Player", "BuyInApp", InAppId);
			Assert.True(Until(() => Store.connectionErrorPopup.gameObject.activeSelf, 2f));
			Assert.False(Store.parentsGatePopup.gameObject.activeSelf);
			Store.connectionErrorPopup.Hide();

			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Send("Player", "BuyInApp", InAppId);
			// Nothing finishes before the gate; after it, exactly one ok=false line and an
			// inapp_purchase/failed event carrying the id follow.
			Assert.Equal(0, Printed("in-app " + InAppId + " purchase finished, ok=false"));
			PassGate();
			ProcessingShownThenHidden();
			Assert.Equal(1, Printed("in-app " + InAppId + " purchase finished, ok=false"));
			Assert.Equal("inapp_purchase/failed", EventNames().Last());
			Assert.Equal(InAppId, ((Hashtable)Events().Last()["params"])["inapp_id"]);
		}

		[Fact]
		public void RestoreFromBookSettingsAndLinkRestoresNothing()
		{
			StartApp();
			Application.internetReachability = NetworkReachability.NotReachable;
			Send("Player", "Restore");
			Assert.True(Until(() => Store.connectionErrorPopup.gameObject.activeSelf, 2f));
			Assert.False(Store.parentsGatePopup.gameObject.activeSelf);
			Store.connectionErrorPopup.Hide();
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

			Send("Player", "Restore");
			PassGate();
			ProcessingShownThenHidden();
			// Restore runs through the processing screen but does not print ok=true, and the book
			// stays locked.
			Assert.Equal(0, Printed("restore finished, ok=true"));
			AssertBookLocked();

			Assert.True(Until(() => Store.overlaySingleBookUI.activeSelf));
			// The settings route needs its own gate before RestoreButton reaches the same restore.
			Press("SettingsButton");
			AnswerGate();
			Press("RestoreButton");
			PassGate();
			ProcessingShownThenHidden();
			AssertBookLocked();

			// the link reaches the same restore; its gate closed does nothing
			Send("Player", "OpenLink", "purchase://restore");
			// The link opens the gate; hiding it shows no processing screen and opens no URL.
			Assert.True(Until(() => Store.parentsGatePopup.gameObject.activeSelf, 3f));
			Send("ParentsGatePopup", "Hide");
			Run(0.6f);
			Assert.False(Store.processingScreen.gameObject.activeSelf);
			Assert.Empty(UnityHost.openedUrls);
		}

		[Fact]
		public void ReceiptRefusedByBackendFailsAcceptedOneUnlocksBook()
		{
			StartApp();
			int ok = 0, failed = 0, canceled = 0;
			// Three counters record which callback ran; Pending tells Unity IAP the purchase is
			// not finished yet while the backend checks the receipt.
			Store.billing.Purchase(InAppId, () => ok++, () => failed++, () => canceled++);
			Assert.Equal(PurchaseProcessingResult.Pending, StandInStore.DeliverPaidPurchase(InAppId, "refused"));
			Assert.True(Until(() => failed == 1, 5f));
			// The short run confirms no late success or cancel follows the failure.
			Run(0.3f);
			Assert.Equal(0, ok + canceled);
			Assert.False(Store.IsPurchased(InAppId));
			AssertBookLocked();

			// With receipts accepted, the second purchase succeeds, failed stays at 1, and the
			// in-app unlocks the book so page 2 opens.
			backend.AcceptReceipts = true;
			Store.billing.Purchase(InAppId, () => ok++, () => failed++, () => canceled++);
			StandInStore.DeliverPaidPurchase(InAppId, "accepted");
			Assert.True(Until(() => ok == 1, 5f));
			Assert.Equal(1, failed);
			Assert.True(Store.IsPurchased(InAppId));
			Assert.True(Store.IsBookPurchased());
			Send("Player", "GoToPage", 2);
			Assert.True(Until(() => Store.player.GetCurrentPageIndex() == 2, 2f));
		}

		[Fact]
		public void ReturnToAppRefreshesAccountButBookStaysLockedWithoutStoreApp()
		{
			StartApp();
			Assert.True(Until(() => Store.overlaySingleBookUI.activeSelf, 5f), "the account did not sync");
			bool saved = false;
			// Saving to the account leaves local prefs unchanged until a refresh pulls it down.
			Store.accountManager.SetPreferences(new Hashtable { { "account_note", "from the account" } }, done => saved = done);
			Assert.True(Until(() => saved, 5f));
			Assert.Null(User.prefs.Get<string>("account_note"));

			// before the bonus was shown a resume refreshes nothing
			UnityHost.Pause(true);
			UnityHost.Pause(false);
			Assert.False(Store.processingScreen.gameObject.activeSelf);

			// Once bonusShowed is set, a resume refreshes: the account note reaches local prefs,
			// but no store bonus is granted and the book stays locked.
			Store.bonusShowed = true;
			UnityHost.Pause(true);
			UnityHost.Pause(false);
			ProcessingShownThenHidden();
			Assert.Equal("from the account", User.prefs.Get<string>("account_note"));
			Assert.Null(Store.ReceivedStoreBonus);
			Assert.DoesNotContain("bonus_received/store", EventNames());
			AssertBookLocked();
		}
	}
}
