/*
 * Binds the music and sound-effect sliders to the store's preferences. Each time the popup is
 * enabled, the stored values are copied into the sliders; the slider callbacks then write changes
 * straight back. The popup also shows the device identifier and can trigger a purchase restore.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore
{
    public class SettingsPopup : BasePopup
    {
        public AudioClip clickSound;
        public Slider musicSlider;
        public Slider sfxSlider;

        public Text deviceIdText;

        public Text congratsText;

        void OnEnable()
        {
            musicSlider.value = bookStore.preferences.MusicVolume;
            sfxSlider.value = bookStore.preferences.SoundFXVolume;
            deviceIdText.text = SystemInfo.deviceUniqueIdentifier;
        }

        public void MusicVolumeChange()
        {
            bookStore.preferences.MusicVolume = musicSlider.value;
        }

        public void SoundFXVolumeChange()
        {
            bookStore.preferences.SoundFXVolume = sfxSlider.value;
        }

        public void RestorePurchases()
        {
            bookStore.RestorePurchases();
        }

        /// <summary>
        /// Adds nothing beyond the base popup's Show.
        /// </summary>
        public override void Show(System.Action onSuccess)
        {
            base.Show(onSuccess);
        }
    }
}
