/*
 * Base for popups that slide their content up from below while fading a backdrop in, and reverse
 * both to hide. Show with no arguments runs a parental gate first when one is assigned, passing
 * onClose as the gate's fail action. While a tween runs, input is cut off through the current
 * EventSystem and restored when the tween completes. The store singleton's currentPopup tracks the
 * popup on screen, and onClose fires once after a hide and is then cleared.
 */
using System.Collections;

using BookStore.Single;

using UnityEngine;
using UnityEngine.EventSystems;

namespace BookStore {
	public class BasePopup : MonoBehaviour {
		public BookStore bookStore;
		public CanvasGroup fadeScreen;
		public Transform content;
		public ParentsGatePopup parentsGatePopup;

		/// <summary>
		/// Off-screen start and end point for the content, 2048 units below its resting position.
		/// </summary>
		private readonly Vector3 hidePosition = new Vector3(0f, -2048f);
		private readonly Vector3 showPosition = Vector3.zero;

		public AudioClip popupSound;
		public System.Action onClose;

		private EventSystem eventSystem = null;

		public void Show()
		{ 
			if (parentsGatePopup != null) {
				parentsGatePopup.Show(() => {
					Show(null);
				}, onClose);
			} else {
				Show(null);
			}
		}

		public virtual void Hide()
		{
			Hide(() => {});
		}

		public virtual void Show(System.Action onComplete)
		{
			if (SingleStore.instance != null)
				SingleStore.instance.currentPopup = this;

			if (eventSystem == null)
				eventSystem = EventSystem.current;

			if (eventSystem != null)
				eventSystem.enabled = false;

			// Only a popup that was inactive is reset to hidden, so showing again during a hide
			// continues from wherever the content and fade currently stand.
			if (!gameObject.activeSelf) {
				gameObject.SetActive(true);
				content.transform.localPosition = hidePosition;
				fadeScreen.alpha = 0f;
			}

			transform.SetAsLastSibling();

			this.PlaySound(popupSound, bookStore.preferences.SoundFXVolume);

			// Earlier popup-tagged tweens on the content are stopped before the new ones start.
			Tween.Stop(content, "popup");
			
			Tween.Value(0.3f, 0f)
			.From(fadeScreen.alpha)
			.To(1f)
			.OnUpdate(delegate (float f) {
				fadeScreen.alpha = f;
			})
			.Target(content)
			.Tags("popup")
			.Start();

			// The move starts 0.1 s after the fade begins, and input returns only when the move
			// ends.
			Tween.Move(content, 0.3f, 0.1f)
				.To(showPosition)
				.OnComplete(delegate {
					if (eventSystem != null)
						eventSystem.enabled = true;

					if (onComplete != null)
						onComplete();
				})
				.Tags("popup")
				.Start();
		}

		public virtual void Hide(System.Action onComplete)
		{
			// Hiding an inactive popup does nothing, so its callbacks and onClose do not run.
			if (!gameObject.activeSelf)
				return;

			if (eventSystem == null)
				eventSystem = EventSystem.current;

			if (eventSystem != null)
				eventSystem.enabled = false;

			this.PlaySound(popupSound, bookStore.preferences.SoundFXVolume);

			Tween.Stop(content, "popup");

			Tween.Value(0.3f, 0.1f)
			.From(fadeScreen.alpha)
			.To(0f)
			.OnUpdate(delegate (float f) {
				fadeScreen.alpha = f;
			})
			.OnComplete(delegate {
				// Completion order: deactivate, clear currentPopup only if it still points here,
				// restore input, then run onComplete before onClose.
				gameObject.SetActive(false);
				if (SingleStore.instance != null && SingleStore.instance.currentPopup == this)
					SingleStore.instance.currentPopup = null;

				if (eventSystem != null)
				{
					eventSystem.enabled = true;
					eventSystem = null;
				}

				if (onComplete != null)
					onComplete();
				if (onClose != null)
					onClose();
				onClose = null;
			})
			.Target(content)
			.Tags("popup")
			.Start();

			Tween.Move(content, 0.3f, 0f)
				.To(hidePosition)
				.Tags("popup")
				.Start();
		}

		public virtual void Hide(System.Action onComplete, string eventName, Hashtable hashtable = null)
		{
			SendEvent(eventName, hashtable);
			Hide(onComplete);
		}

		public void SendEvent(string eventName, Hashtable hashtable = null)
		{
			UserPreferences.instance.SendEvent(eventName, hashtable);
		}
	}
}
