using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class LinkTests : AppTest
	{
		[Fact]
		public void SendEventLinksAreReportedOtherLinksOpenOnlyAfterGate()
		{
			StartApp();
			// Gives event "star_tap" with params page "2" and color "red"; values stay strings.
			// The event is both queued and reported, with no gate.
			Send("Player", "OpenLink", "sendEvent://star_tap,page:2,color:red");
			Assert.Equal("star_tap", EventNames().Last());
			var parameters = (Hashtable)Events().Last()["params"];
			Assert.Equal("2", parameters["page"]);
			Assert.Equal("red", parameters["color"]);
			Assert.Equal("star_tap", Reported().Last());
			// A link without parameters queues its event with null params, not an empty table.
			Send("Player", "OpenLink", "sendEvent://book_end");
			Assert.Equal("book_end", EventNames().Last());
			Assert.Null(Events().Last()["params"]);
			Assert.False(Store.parentsGatePopup.gameObject.activeSelf);

			// Opened only after the gate is passed, and with the trailing space trimmed.
			Send("Player", "OpenLink", "https://example.com/more ");
			Assert.Empty(UnityHost.openedUrls);
			AnswerGate();
			Assert.Equal(new[] { "https://example.com/more" }, UnityHost.openedUrls);

			// a closed gate opens nothing
			Send("Player", "OpenLink", "https://example.com/other");
			Assert.True(Until(() => Store.parentsGatePopup.gameObject.activeSelf, 3f));
			// 0.6 seconds lets the gate finish closing; a closed gate opens nothing.
			Send("ParentsGatePopup", "Hide");
			Run(0.6f);
			Assert.Single(UnityHost.openedUrls);
		}

		[Fact]
		public void SocialPageAndRateUsOpenAfterGateAndRateMarksRated()
		{
			StartApp();
			Send("Player", "OpenSocialPage", "https://social.example/page");
			Assert.Empty(UnityHost.openedUrls);
			AnswerGate();
			Assert.Equal(new[] { "https://social.example/page" }, UnityHost.openedUrls);
			Assert.False(Store.preferences.RateUs);

			// Rate waits for the gate as well. Once it is passed, the URL opens, RateUs and
			// isRated become true, and a "rate" event is queued with scene_name "main_menu".
			Send("Player", "Rate", "https://store.example/rate");
			Assert.Single(UnityHost.openedUrls);
			AnswerGate();
			Assert.Equal("https://store.example/rate", UnityHost.openedUrls.Last());
			Assert.True(Store.preferences.RateUs);
			Assert.True(Store.player.playerStoreBinding.isRated());
			Assert.Equal("rate", EventNames().Last());
			Assert.Equal("main_menu", ((Hashtable)Events().Last()["params"])["scene_name"]);
		}

		[Fact]
		public void ParentsGateAsksDigitsAsWordsAndDealsNewOnesAfterWrongAnswer()
		{
			StartApp();
			int passed = 0, failed = 0;
			var gate = Store.parentsGatePopup;
			// Shows the gate directly with pass and fail counters.
			gate.Show(() => passed++, () => failed++);
			Assert.True(Until(() => gate.gameObject.activeSelf, 3f));
			var digits = GateDigits();
			Assert.Equal(3, digits.Length);
			Assert.All(digits, d => Assert.InRange(d, 0, 9));

			Send("ParentsGatePopup", "PressedNumber", digits[0]);
			Assert.Equal(digits[0].ToString(), gate.answerText.text);
			// The question carries rich-text colour tags, which GateDigits strips before matching
			// each word.
			Assert.StartsWith("<color=", gate.questionText.text);

			// a wrong answer: the gate stays, the answer clears, new digits are dealt
			Send("ParentsGatePopup", "PressedNumber", (digits[1] + 1) % 10);
			// The third press completes a wrong three-digit answer.
			Send("ParentsGatePopup", "PressedNumber", digits[2]);
			Assert.True(gate.gameObject.activeSelf);
			Assert.Equal("", gate.answerText.text);
			// New digits can repeat the old ones by chance, so up to three more wrong answers are
			// tried before asserting.
			bool dealt = !digits.SequenceEqual(GateDigits());
			for (int i = 0; i < 3 && !dealt; i++) {
				digits = GateDigits();
				AnswerGate(false);
				dealt = !digits.SequenceEqual(GateDigits());
			}
			Assert.True(dealt);
			Assert.Equal(0, passed);

			AnswerGate();
			Assert.False(gate.gameObject.activeSelf);
			Assert.Equal(1, passed);
			Assert.Equal(0, failed);

			// A passed gate drops its caller's cancel action: the next gate, closed, does not run it.
			Send("Player", "Restore");
			Assert.True(Until(() => gate.gameObject.activeSelf, 3f));
			Send("ParentsGatePopup", "Hide");
			Run(0.6f);
			Assert.Equal(0, failed);
		}
	}
}
