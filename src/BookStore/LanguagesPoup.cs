/*
 * Language picker popup that marks the button of the current language and shows that language's
 * flag and name. On enable it subscribes to language changes and restyles each button once;
 * OnDisable unsubscribes. A later change while enabled refreshes only the flag and name, not the
 * button styles.
 */
using System;
using I2.Loc;

using UnityEngine;
using UnityEngine.UI;

namespace BookStore {
	public class LanguagesPoup : BasePopup {

		[Serializable]
		public class Button {
			public string language;
			public UnityEngine.UI.Button button;
			public Text text;
			public GameObject activeBorder;
			public Sprite flag;
		}

		public Button[] buttons;

		public Sprite[] activeSprites;
		public Sprite[] passiveSprites;

		public Text languageText;
		public Image flagImage;

		private void OnEnable()
		{
			UserPreferences.instance.onLanguageChange += this.OnLanguageChange;
			OnLanguageChange();

			foreach (var item in buttons) {
				bool isActive = item.language == LocalizationManager.CurrentLanguageCode;
				// Sprite arrays are read at index 0 for the normal image and index 1 for the
				// pressed one. When activeSprites is empty the swap is skipped.
				if (activeSprites.Length > 0) {
					if (isActive) {
						SpriteState tmp = item.button.spriteState;
						tmp.pressedSprite = activeSprites[1];
						item.button.spriteState = tmp;
						item.button.image.sprite = activeSprites[0];
					} else {
						SpriteState tmp = item.button.spriteState;
						tmp.pressedSprite = passiveSprites[1];
						item.button.spriteState = tmp;
						item.button.image.sprite = passiveSprites[0];
					}
				}

				ColorBlock tmpCB = item.button.colors;
				// The active button's tint colours get alpha 0 and every other button's get alpha
				// 1.
				float aValue = (isActive) ? 0 : 1;
				Color color = tmpCB.normalColor;
				color.a = aValue;
				tmpCB.normalColor = color;
				color = tmpCB.highlightedColor;
				color.a = aValue;
				tmpCB.highlightedColor = color;
				color = tmpCB.pressedColor;
				color.a = aValue;
				tmpCB.pressedColor = color;
				
				item.button.colors = tmpCB;

				if (item.activeBorder != null)
					item.activeBorder.SetActive(isActive);
				item.text.color = (isActive) ? new Color32(213,214,215,255) : new Color32(255,255,255,255);
			}
		}

		private void OnDisable()
		{
			UserPreferences.instance.onLanguageChange -= this.OnLanguageChange;
		}

		public void OnLanguageChange()
		{
			foreach (var item in buttons) {
				bool isActive = item.language == LocalizationManager.CurrentLanguageCode;
				if (isActive) {
					if (flagImage != null)
						flagImage.sprite = item.flag;

					if (languageText != null)
						languageText.text = LocalizationManager.CurrentLanguage;
				}
			}
		}
	}
}
