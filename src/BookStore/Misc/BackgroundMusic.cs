/*
 * Fades a looping music clip in and out on an AudioSource that the first Play call creates. The
 * volume heard is the fade level times the preference music volume, and it is refreshed whenever
 * that preference changes. Play fades toward 1 and Stop fades toward 0 over half a second, then
 * stops playback.
 */
using UnityEngine;

namespace BookStore.Misc {
public class BackgroundMusic : MonoBehaviour {

    public AudioClip audioClip;
    public BookStore bookStore;

	AudioSource audioSource;

	float maxVolume = 1, volume = 1;

	public void Play() {
        if (audioSource == null) {
			audioSource = gameObject.AddComponent<AudioSource>();
			audioSource.clip = audioClip;
			audioSource.loop = true;
			audioSource.volume = 0;
			audioSource.playOnAwake = false;
			bookStore.preferences.onAudioVolumeChange += () => {
				maxVolume = bookStore.preferences.MusicVolume;
				audioSource.volume = volume * maxVolume;
			};
			maxVolume = bookStore.preferences.MusicVolume;
		}
        if (!audioSource.isPlaying) {
			volume = 0;
			audioSource.volume = 0;
			audioSource.Play();
        }
		// Cancels any fade in progress, so a new fade starts from the level the last one reached.
		Tween.Stop(this);
		Tween.Value(.5f, 0).From(volume).To(1).OnUpdate(f => {
			volume = f;
			audioSource.volume = f * maxVolume;
		}).Target(this).Start();
	}

	public void Stop() {
		// Calling Stop before Play has ever run does nothing.
		if (audioSource == null) return;
		Tween.Stop(this);
		Tween.Value(.5f, 0).From(volume).To(0).OnUpdate(f => {
			volume = f;
			audioSource.volume = f * maxVolume;
		}).Target(this).OnComplete(() => { audioSource.Stop(); }).Start();
	}
}
}
