using System;

using I2.Loc;

using UnityEngine;
using UnityEngine.UI;

using BookStore.Misc;

namespace BookStore {
	/// <summary>
	/// Popup whose three texts come from localization terms; the button callback runs once after
	/// the popup hides.
	/// </summary>
	public class AlertPopup : BasePopup {
		public Text titleText, messageText, buttonText;
		public CanvasGroup canvasGroup;
		public RectTransform window;

		private Action onButtonClick;

		public void Show(string titleTerm, string messageTerm, string buttonTerm, System.Action onButtonClick = null)
		{
			titleText.text = LocalizationManager.GetTermTranslation(titleTerm);
			messageText.text = LocalizationManager.GetTermTranslation(messageTerm);
			buttonText.text = LocalizationManager.GetTermTranslation(buttonTerm);
			this.onButtonClick = onButtonClick;
			Show(null);
		}

		public void OnButton()
		{
			Hide(delegate {
				if (onButtonClick != null) {
					// Cleared before the call so a repeated press cannot run it twice, and a callback
					// that shows this popup again keeps its new action.
					var action = onButtonClick;
					onButtonClick = null;
					action();
				}
			});
		}
	}
}
