/*
 * Sets a label's font and size for the current language on each localisation event and on enable.
 * The defaults are applied first and then overridden by the first matching entry; a null font or a
 * zero size keeps the earlier value.
 */
using I2.Loc;

using UnityEngine;
using UnityEngine.UI;

public class LocalizeLabelFont : MonoBehaviour {
	[System.Serializable]
	public class LangText {
		public Font font;
		public int size;
		public string code;
	}

	public Text text;
	public Font defaultFont;
	public int defaultSize;
	public LangText[] langTexts;

	void Awake()
	{
		LocalizationManager.OnLocalizeEvent += CustomLocalization;
	}

	void OnDestroy()
	{
		LocalizationManager.OnLocalizeEvent -= CustomLocalization;
	}

	private void CustomLocalization()
	{
		if (defaultFont != null)
			text.font = defaultFont;
		if (defaultSize != 0)
			text.fontSize = defaultSize;

		if (langTexts != null) {
			foreach (var item in langTexts) {
				if (item.code == LocalizationManager.CurrentLanguageCode) {
					if (item.font != null)
						text.font = item.font;
					if (item.size != 0)
						text.fontSize = item.size;
					break;
				}
			}
		}
	}

	void OnEnable()
	{
		CustomLocalization();
	}
}
