/*
 * Shows only the object listed for the current language code and hides all the others, on each
 * localisation event and on enable. With no matching code, every listed object stays hidden.
 */
using I2.Loc;

using UnityEngine;

public class LocalizeTextImage : MonoBehaviour {
	[System.Serializable]
	public class LangTextImage {
		public GameObject textObject;
		public string code;
	}

	public LangTextImage[] langTextImages;

	void Awake()
	{
		LocalizationManager.OnLocalizeEvent += LocalizeImage;		
	}

	void OnDestroy()
	{
		LocalizationManager.OnLocalizeEvent -= LocalizeImage;		
	}

	private void LocalizeImage()
	{
		DisableAll();

		for (int i = 0, count = langTextImages.Length; i < count; i++) {
			if (langTextImages[i].code == I2.Loc.LocalizationManager.CurrentLanguageCode) {
				if (langTextImages[i].textObject != null)
					langTextImages[i].textObject.SetActive(true);
				// The first match wins, so later entries with the same code stay hidden.
				break;
			}
		}
	}

	void OnEnable()
	{
		LocalizeImage();
	}

	private void DisableAll()
	{
		for (int i = 0, count = langTextImages.Length; i < count; i++) {
			if (langTextImages[i].textObject != null)
				langTextImages[i].textObject.SetActive(false);
		}
	}
}
