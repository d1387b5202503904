/*
 * Plays a clip when the object is clicked, through parent when one is set. It uses the store's
 * effects volume, or full volume when there is no store.
 */
using BookStore;

using UnityEngine;
using UnityEngine.EventSystems;

namespace BookStore.Misc {
	public class ButtonSound : MonoBehaviour, IPointerClickHandler {
		public AudioClip audioClip;
		public MonoBehaviour parent;

		public void OnPointerClick(PointerEventData eventData)
		{
			float volume = 1f;
			if (BookStore.instance != null)
				volume = BookStore.instance.preferences.SoundFXVolume;

			if (parent != null)
				parent.PlaySound(audioClip, volume);
			else
				this.PlaySound(audioClip, volume);
		}
	}
}
