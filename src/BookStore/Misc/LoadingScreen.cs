/*
 * Modal loading overlay that fades in, blocks input through the current EventSystem, and fades out
 * again. _visibleCounter records whether it is showing: a Show while showing only runs the
 * callback, and Hide lowers the counter. Without a CanvasGroup the overlay switches on and off at
 * once. Input is restored when the overlay becomes inactive.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BookStore.Misc {
	public class LoadingScreen : MonoBehaviour {
		public CanvasGroup canvasGroup;
		private Tween.Base _animationTween;
		private EventSystem _eventSystem;
		private int _visibleCounter;

		public void Show(Action onComplete = null)
		{
			// A second Show returns early, so the counter never rises above 1 and a single Hide
			// ends the showing state.
			if (_visibleCounter > 0) {
				if (onComplete != null)
					onComplete();
				return;
			}
			_visibleCounter++;

			if (EventSystem.current != null) {
				_eventSystem = EventSystem.current;
				if (_eventSystem != null)
					_eventSystem.enabled = false;
			}

			if (canvasGroup == null) {
				gameObject.SetActive(true);

				if (onComplete != null)
					onComplete();
			} else {
				if (!gameObject.activeSelf) {
					gameObject.SetActive(true);
					canvasGroup.alpha = 0f;
				}

				FadeCanvas(1f, onComplete);
			}
		}

		public void Hide(float time = 0.25f, float delay = 0f)
		{
			// Hide on an idle, inactive screen does nothing.
			if (_visibleCounter <= 0 && !gameObject.activeInHierarchy) {
				return;
			}

			if (canvasGroup == null) {
				gameObject.SetActive(false);

				if (_eventSystem != null) {
					_eventSystem.enabled = true;
					_eventSystem = null;
				}

				if (_visibleCounter > 0) {
					_visibleCounter--;
				}
			} else if (gameObject.activeSelf) {
				// The counter drops at once, so a Show during the fade-out fades the screen back in;
				// input comes back only when the fade-out completes.
				if (_visibleCounter > 0) {
					_visibleCounter--;
				}
				FadeCanvas(0f, null, time, delay);
			}
		}

		private void FadeCanvas(float targetOpacity, Action onComplete = null, float time = 0.25f, float delay = 0f)
		{
			Tween.Stop(this, "opacity");

			Tween.Value(time, delay)
				.From(canvasGroup.alpha)
				.To(targetOpacity)
				.OnUpdate((float f) => {
					canvasGroup.alpha = f;
				})
				.OnComplete(delegate {
					// Only a fade to zero deactivates the screen and returns input; a fade-in
					// keeps input blocked.
					if (targetOpacity == 0f) {
						gameObject.SetActive(false);

						if (_eventSystem != null) {
							_eventSystem.enabled = true;
							_eventSystem = null;
						}
					}

					if (onComplete != null)
						onComplete();
				})
				.Target(this)
				.Tags("opacity")
				.Start();
		}
	}
}
