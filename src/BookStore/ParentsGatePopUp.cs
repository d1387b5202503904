/*
 * Parental gate that asks for three random digits, each shown through its localisation term, and
 * runs a success action once they are entered in order. Show deals the digits and stores the
 * actions, and PressedNumber records presses and checks the answer after the third. Closing
 * through Hide without passing runs the fail action after hiding.
 */
using System;

using I2.Loc;

using UnityEngine;
using UnityEngine.UI;

using BookStore.Misc;

namespace BookStore {
	public class ParentsGatePopup : BasePopup {
		public Text questionText, answerText;

		public AudioClip digitsSound;

		private Action onSuccess;
		private Action onFail;

		private string expression;
		private string result;
		private string answer;
		private bool isPassed = false;

		private const int DIGIT_COUNT = 3;
		private int[] questionDigits;
		private int[] answerDigits;
		/// <summary>
		/// Index of the last entered digit; -1 means none has been entered yet.
		/// </summary>
		private int curentNumber = 0;

		public string answerColor = "#0099ff";

		public override void Show(Action onSuccess)
		{
			this.onSuccess = onSuccess;

			Refresh();
			
			base.Show(null);
		}

		public void Show(Action onSuccess, Action onFail)
		{
			this.onFail = onFail;
			isPassed = false;
			Show(onSuccess);
		}

		public override void Hide(Action onComplete)
		{
			// The success action is dropped on any hide that goes through this override.
			onSuccess = null;
			
			base.Hide(delegate {
				if (onComplete != null)
					onComplete();
				if (!isPassed && onFail != null)
					onFail();
				onFail = null;
			});
		}

		public void PressedNumber(int value)
		{
			curentNumber++;
			
			answerDigits[curentNumber] = value;

			RefreshText();

			// The last press checks the answer; a wrong answer deals new digits.
			if (curentNumber >= DIGIT_COUNT - 1) {
				if (CheckResult()) {
					// base.Hide skips the fail handling in this override and runs onSuccess after
					// hiding; the caller's fail action is dropped, so no later gate runs it.
					onFail = null;
					base.Hide(onSuccess);
					return;
				} else {
					Refresh();
				}
			}

			// The digit sound plays only while the gate stays open, at half the effects volume.
			this.PlaySound(digitsSound, 0.5f * bookStore.preferences.SoundFXVolume);
		}

		private void Refresh()
		{
			questionDigits = new int[DIGIT_COUNT];
			answerDigits = new int[DIGIT_COUNT];
			curentNumber = -1;

			for (int i = 0; i < DIGIT_COUNT; i++) {
				questionDigits[i] = UnityEngine.Random.Range(0, 10);
			}

			RefreshText();
		}

		private void RefreshText()
		{
			string questionTerm = string.Empty;
			string answerTerm = string.Empty;
			string tmp = string.Empty;
			for (int i = 0; i < DIGIT_COUNT; i++) {
				LocalizationManager.TryGetTermTranslation(questionDigits[i].ToString(), out tmp);
				if (i < DIGIT_COUNT - 1)
					tmp += ", ";

				// Entered digits appear in the answer line separated by spaces, and a question
				// digit is coloured when it matches its entry. For question 3, 7, 1 with entries 3
				// 8, only the 3 is coloured.
				if (i <= curentNumber) {
					answerTerm += answerDigits[i].ToString();
					if (i < curentNumber)
						answerTerm += " ";
					if (questionDigits[i] == answerDigits[i])
						tmp = string.Format("<color={0}>{1}</color>", answerColor, tmp);
				}

				questionTerm += tmp;
			}

			
			answerText.text = answerTerm;
			questionText.text = questionTerm;
		}

		private bool CheckResult()
		{
			for (int i = 0; i < DIGIT_COUNT; i++) {
				if (questionDigits[i] != answerDigits[i])
					return false;
			}
			return true;
		}
	}
}
