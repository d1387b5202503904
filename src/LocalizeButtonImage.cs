/*
 * Swaps a button's normal and pressed sprites for those listed under the current language code, on
 * every localisation event and on enable. With no matching code, or with no button or image
 * assigned, the sprites stay as they are.
 */
using I2.Loc;

using UnityEngine;
using UnityEngine.UI;

public class LocalizeButtonImage : MonoBehaviour {
	[System.Serializable]
	public class LangButtonImage {
		public Sprite defaultSprite;
		public Sprite pressedSprite;
		public string code;
	}

	public Button button;
	public Image btnDefaultImage;
	public LangButtonImage[] langImages;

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
		if (btnDefaultImage == null)
			return;

		if (button == null)
			return;

		foreach (var item in langImages) {
			if (item.code == LocalizationManager.CurrentLanguageCode) {
				btnDefaultImage.sprite = item.defaultSprite;
				// A fresh SpriteState also clears the highlighted and disabled sprites.
				SpriteState tmp = new SpriteState();
				tmp.pressedSprite = item.pressedSprite;
				button.spriteState = tmp;
				break;
			}
		}
	}

	void OnEnable()
	{
		CustomLocalization();
	}
}
